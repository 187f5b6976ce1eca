/*
 * Cancels a table's order: stamps it cancelled with a UTC close time and frees its table, and if
 * that table is merged into another, frees the other one too and clears the link on both. All
 * changes are saved in one call, and only then is waste for the order recorded through the
 * inventory service.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Inventory;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Commands;

public class CancelTableOrderHandler : IRequestHandler<CancelTableOrderCommand>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IInventoryService _inventoryService;

    public CancelTableOrderHandler(IJalteTiaDbContext dbContext, IInventoryService inventoryService)
    {
        _dbContext = dbContext;
        _inventoryService = inventoryService;
    }

    public async Task Handle(CancelTableOrderCommand command, CancellationToken cancellationToken)
    {
        // FirstAsync throws when no order or table matches, so an unknown id fails before anything
        // is changed.
        var order = await _dbContext.Orders.FirstAsync(o => o.Id == command.OrderId, cancellationToken);
        var table = await _dbContext.Tables.FirstAsync(t => t.Id == order.TableId, cancellationToken);

        order.Status = OrderStatus.Cancelled;
        order.ClosedAt = DateTime.UtcNow;
        table.Status = TableStatus.Free;

        // Apply same status to merged table if applicable
        if (table.MergedWithTableId != null)
        {
            var mainTable = await _dbContext.Tables.FirstAsync(t => t.Id == table.MergedWithTableId, cancellationToken);
            mainTable.Status = TableStatus.Free;
            mainTable.MergedWithTableId = null;
            table.MergedWithTableId = null;
        }

        // Because this save comes first, the cancellation stays stored even if recording waste
        // afterwards throws.
        await _dbContext.SaveChangesAsync(cancellationToken);
        
        await _inventoryService.RecordWasteAsync(order.Id, order.CashierId, cancellationToken);
    }
}
