/*
 * Records goods received against a purchase order: it loads the order with its lines and their
 * products, adds each received quantity to the line and the product's stock, logs one stock
 * movement per applied line, then sets the order status and saves everything in one
 * SaveChangesAsync call.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Inventory.Commands;

public class ReceiveGoodsHandler : IRequestHandler<ReceiveGoodsCommand>
{
    private readonly IJalteTiaDbContext _dbContext;

    public ReceiveGoodsHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task Handle(ReceiveGoodsCommand command, CancellationToken cancellationToken)
    {
        // FirstAsync throws if no order has this id, so a missing order stops the handler before
        // any change.
        var po = await _dbContext.PurchaseOrders
            .Include(po => po.Lines)
            .FirstAsync(po => po.Id == command.PurchaseOrderId, cancellationToken);

        var lineMap = po.Lines.ToDictionary(l => l.Id);

        var productIds = po.Lines.Select(l => l.ProductId).Distinct().ToList();
        var products = await _dbContext.Products
            .Where(p => productIds.Contains(p.Id))
            .ToListAsync(cancellationToken);
        var productMap = products.ToDictionary(p => p.Id);

        // Unknown line ids and non-positive quantities are skipped; a line id listed twice adds
        // both quantities.
        foreach (var line in command.ReceivedLines)
        {
            if (!lineMap.TryGetValue(line.PurchaseOrderLineId, out var poLine))
                continue;
            if (line.ReceivedQty <= 0)
                continue;

            poLine.QuantityReceived += line.ReceivedQty;

            // A product missing from the database still gets a movement record, but no stock
            // change.
            if (productMap.TryGetValue(poLine.ProductId, out var product))
            {
                product.CurrentStock += line.ReceivedQty;
            }

            _dbContext.StockMovements.Add(new Domain.Entities.StockMovement
            {
                ProductId = poLine.ProductId,
                Quantity = line.ReceivedQty,
                MovementType = MovementType.POReceived,
                CashierId = command.CashierId,
                ReferenceId = po.Id,
                CreatedAt = DateTime.UtcNow
            });
        }

        // Example: ordered 10 and received 4 gives PartiallyReceived; if nothing has been
        // received, the status stays as it was.
        var allReceived = po.Lines.All(l => l.QuantityReceived >= l.QuantityOrdered);
        var anyReceived = po.Lines.Any(l => l.QuantityReceived > 0);

        if (allReceived)
        {
            po.Status = POStatus.Received;
            po.ReceivedAt = DateTime.UtcNow;
        }
        else if (anyReceived)
        {
            po.Status = POStatus.PartiallyReceived;
        }

        await _dbContext.SaveChangesAsync(cancellationToken);
    }
}
