/*
 * MediatR request: sending it with an order id yields an OpenAdvanceCollectionResponse.
 */
using MediatR;

namespace JalteTia.Application.Advance.Commands;

public record OpenAdvanceCollectionCommand(int OrderId) : IRequest<OpenAdvanceCollectionResponse>;
