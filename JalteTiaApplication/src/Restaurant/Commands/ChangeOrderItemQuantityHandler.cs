/*
 * Sets an order item's quantity, or deletes the item when the requested quantity is not positive,
 * then saves the change.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Commands;

public class ChangeOrderItemQuantityHandler : IRequestHandler<ChangeOrderItemQuantityCommand>
{
    private readonly IJalteTiaDbContext _dbContext;

    public ChangeOrderItemQuantityHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task Handle(ChangeOrderItemQuantityCommand command, CancellationToken cancellationToken)
    {
        // An unknown item id makes FirstAsync throw, so nothing is saved.
        var item = await _dbContext.OrderItems.FirstAsync(i => i.Id == command.OrderItemId, cancellationToken);

        // Negative values take this branch too, so a quantity of -2 removes the item instead of
        // storing a negative count.
        if (command.Quantity <= 0)
        {
            // Quantity 0 => samo izgubi stavku
            _dbContext.OrderItems.Remove(item);
        }
        else
        {
            item.Quantity = command.Quantity;
        }

        await _dbContext.SaveChangesAsync(cancellationToken);
    }
}
