/*
 * Deletes one order item by id through the database context. It looks the row up first and saves
 * only when one is found, so an unknown id finishes without error or change.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Commands;

public record RemoveOrderItemCommand : IRequest
{
    public int OrderItemId { get; init; }
}

public class RemoveOrderItemHandler : IRequestHandler<RemoveOrderItemCommand>
{
    private readonly IJalteTiaDbContext _dbContext;

    public RemoveOrderItemHandler(IJalteTiaDbContext dbContext) { _dbContext = dbContext; }

    public async Task Handle(RemoveOrderItemCommand command, CancellationToken cancellationToken)
    {
        var orderItem = await _dbContext.OrderItems
            .FirstOrDefaultAsync(oi => oi.Id == command.OrderItemId, cancellationToken);

        // A missing item is skipped quietly, and SaveChangesAsync is not called.
        if (orderItem is not null)
        {
            _dbContext.OrderItems.Remove(orderItem);
            await _dbContext.SaveChangesAsync(cancellationToken);
        }
    }
}
