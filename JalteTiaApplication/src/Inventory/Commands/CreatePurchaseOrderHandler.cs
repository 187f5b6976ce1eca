/*
 * Creates a purchase order in Draft status from the command. Its lines are copied from the
 * command's lines, the notes are trimmed, and the order is saved. The response carries the order's
 * Id, read after the save.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Inventory.Commands;

public class CreatePurchaseOrderHandler : IRequestHandler<CreatePurchaseOrderCommand, CreatePurchaseOrderResponse>
{
    private readonly IJalteTiaDbContext _dbContext;

    public CreatePurchaseOrderHandler(IJalteTiaDbContext dbContext) => _dbContext = dbContext;

    public async Task<CreatePurchaseOrderResponse> Handle(CreatePurchaseOrderCommand command, CancellationToken cancellationToken)
    {
        var order = new PurchaseOrder
        {
            SupplierId = command.SupplierId,
            Status = POStatus.Draft,
            CreatedById = command.CreatedById,
            CreatedAt = DateTime.UtcNow,
            Notes = command.Notes?.Trim()
        };

        // The lines hang off the order, so one Add and one save cover the order and all its lines.
        // An empty Lines list gives an order with no lines, because no check here forbids it.
        order.Lines = command.Lines.Select(l => new PurchaseOrderLine
        {
            ProductId = l.ProductId,
            QuantityOrdered = l.OrderedQty,
            UnitCost = l.UnitCost
        }).ToList();

        _dbContext.PurchaseOrders.Add(order);
        await _dbContext.SaveChangesAsync(cancellationToken);

        // Order.Id is read only after SaveChangesAsync, the point at which the saved order's key
        // is expected to be set.
        return new CreatePurchaseOrderResponse(order.Id);
    }
}
