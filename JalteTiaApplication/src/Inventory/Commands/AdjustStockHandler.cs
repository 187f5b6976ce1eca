/*
 * Records a manual stock adjustment for one product. It loads the product and reads two sync
 * settings, then either applies the quantity to the product's stock directly or leaves the stock
 * alone and pushes the saved movement to a sync service. In both cases it saves a StockMovement of
 * type Adjustment and then writes an audit entry.
 */
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Inventory.Commands;

public class AdjustStockHandler : IRequestHandler<AdjustStockCommand>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IAuditLogger _auditLogger;
    private readonly IStockSyncService _stockSync;

    public AdjustStockHandler(IJalteTiaDbContext dbContext, IAuditLogger auditLogger, IStockSyncService stockSync)
    {
        _dbContext = dbContext;
        _auditLogger = auditLogger;
        _stockSync = stockSync;
    }

    public async Task Handle(AdjustStockCommand command, CancellationToken cancellationToken)
    {
        // FirstAsync throws when no product has this id, so a missing product ends the handler
        // before anything is saved.
        var product = await _dbContext.Products.FirstAsync(p => p.Id == command.ProductId, cancellationToken);
        var syncEnabled = await CheckSettingAsync(_dbContext, cancellationToken);

        // With sync off, a Quantity of -3 on stock 10 leaves CurrentStock at 7; with sync on, the
        // product's stock is not changed here.
        if (!syncEnabled)
        {
            product.CurrentStock += command.Quantity;
        }

        var stockMovement = new StockMovement
        {
            ProductId = command.ProductId,
            Quantity = command.Quantity,
            MovementType = MovementType.Adjustment,
            Reason = command.Reason.Trim(),
            CashierId = command.CashierId,
            ClientMovementId = Guid.NewGuid(),
            CreatedAt = DateTime.UtcNow
        };

        _dbContext.StockMovements.Add(stockMovement);
        // One save persists both the stock change and the movement; the push below runs after it
        // so it gets the saved movement's Id.
        await _dbContext.SaveChangesAsync(cancellationToken);

        if (syncEnabled)
        {
            // The push is started without being awaited, so Handle goes on to the audit log
            // without waiting for it.
            _ = Task.Run(() => _stockSync.PushMovementAsync(stockMovement.Id));
        }

        await _auditLogger.LogAsync(
            command.CashierId,
            "Inventory.Adjust",
            "Product",
            command.ProductId.ToString(),
            null,
            new { command.Quantity, command.Reason, NewStock = product.CurrentStock },
            $"Stock adjusted for '{product.Name}': {command.Quantity} units. New stock: {product.CurrentStock}");
    }

    /// <summary>
    /// Sync counts as on only when both keys exist and each value is exactly "true"; a missing row
    /// or "True" gives false.
    /// </summary>
    internal static async Task<bool> CheckSettingAsync(IJalteTiaDbContext dbContext, CancellationToken cancellationToken)
    {
        var enabled = await dbContext.Settings.FirstOrDefaultAsync(s => s.Key == "Sync.Enabled", cancellationToken);
        var configured = await dbContext.Settings.FirstOrDefaultAsync(s => s.Key == "Sync.IsActivated", cancellationToken);
        return enabled?.Value == "true" && configured?.Value == "true";
    }
}
