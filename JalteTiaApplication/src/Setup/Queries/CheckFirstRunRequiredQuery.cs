/*
 * Parameterless MediatR request whose handler answers with a single boolean.
 */
using MediatR;

namespace JalteTia.Application.Setup.Queries;

public record CheckFirstRunRequiredQuery : IRequest<bool>;
