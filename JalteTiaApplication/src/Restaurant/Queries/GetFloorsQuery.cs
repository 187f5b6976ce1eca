/*
 * Declares a MediatR request with no parameters, answered with a GetFloorsResponse.
 */
using MediatR;

namespace JalteTia.Application.Restaurant.Queries;

public record GetFloorsQuery : IRequest<GetFloorsResponse>;
