/*
 * Applies a physical stock count in one of two ways, chosen by a setting read through
 * AdjustStockHandler.CheckSettingAsync. It first loads every product named in the command with a
 * single query and indexes it by id. Counts for ids with no product are dropped on both paths.
 * When the setting is on, the known counts go to the sync service and local stock is left
 * unchanged. Otherwise each product's stock is set to its counted quantity, a movement records the
 * difference, and all changes are saved together. Both paths write an audit entry and return a
 * count.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Inventory.Commands;

/// <summary>
/// Aplica un inventario fisico: ajusta el stock de cada producto a la cantidad contada.
/// Segun la configuracion, el conteo se envia al backend mediante
/// <see cref="IStockSyncService.CompleteStockTakeAsync"/> o se aplica localmente.
/// </summary>
public class ApplyStockTakeHandler : IRequestHandler<ApplyStockTakeCommand, int>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IAuditLogger _auditLogger;
    private readonly IStockSyncService _stockSync;

    public ApplyStockTakeHandler(
        IJalteTiaDbContext dbContext,
        IAuditLogger auditLogger,
        IStockSyncService stockSync)
    {
        _dbContext = dbContext;
        _auditLogger = auditLogger;
        _stockSync = stockSync;
    }

    public async Task<int> Handle(ApplyStockTakeCommand command, CancellationToken cancellationToken)
    {
        // If an id appears twice in the items, the local path compares the second count against
        // stock already updated by the first. For example, stock 10 with two counts of 7 gives -3
        // and then 0, so only one movement is added.
        var ids = command.Items.Select(i => i.ProductId).ToList();
        var products = await _dbContext.Products
            .Where(p => ids.Contains(p.Id))
            .ToListAsync(cancellationToken);

        var productsById = products.ToDictionary(p => p.Id);

        // Con la configuracion activa el conteo se envia al backend en lugar de
        // ajustarse localmente.
        var propagateToBackend = await AdjustStockHandler.CheckSettingAsync(
            _dbContext, cancellationToken);
        // This branch never changes CurrentStock or calls SaveChangesAsync.
        if (propagateToBackend)
        {
            string? cashierName = null;
            // The name is looked up only for a positive cashier id. It stays null if no cashier
            // matches.
            if (command.CashierId > 0)
            {
                cashierName = await _dbContext.Cashiers.Where(c => c.Id == command.CashierId)
                    .Select(c => c.Name)
                    .FirstOrDefaultAsync(cancellationToken);
            }

            // Every known product is sent, including those whose count equals current stock,
            // unlike the local path below.
            var syncCounts = command.Items
                .Where(i => productsById.ContainsKey(i.ProductId)) // id desconocido -> se omite
                .Select(i => new SyncStockTakeCount(i.ProductId, i.CountedQty))
                .ToList();

            // Endpoint dedicado de inventario fisico.
            await _stockSync.CompleteStockTakeAsync(
                new SyncStockTakeCommand(
                    Guid.NewGuid(),
                    syncCounts,
                    command.CashierId > 0 ? command.CashierId : null,
                    cashierName),
                cancellationToken);

            // The entry records both the number of counts sent and the number of lines received,
            // so skipped ids show as the gap between them.
            await _auditLogger.LogAsync(
                command.CashierId,
                AuditActions.StockTakeCompleted,
                AuditCategories.Inventory,
                AuditEntities.StockTake,
                null,
                new
                {
                    procesados = syncCounts.Count,
                    catalogo = command.Items.Count,
                    sincronizado = true
                },
                $"Conteo de inventario: {syncCounts.Count} productos sincronizados.");

            // Returns the number of counts sent, not the number of products whose stock differs.
            return syncCounts.Count;
        }

        // Solo productos con diferencia.
        var countedProducts = 0;
        foreach (var item in command.Items)
        {
            if (!productsById.TryGetValue(item.ProductId, out var product))
            {
                continue; // id desconocido -> se omite
            }

            // For example, a count of 8 against stock 12 gives a delta of -4. Stock becomes 8, and
            // the movement stores -4.
            var delta = item.CountedQty - product.CurrentStock;
            if (delta == 0)
            {
                continue; // sin diferencia -> sin movimiento
            }

            product.CurrentStock = item.CountedQty;
            countedProducts++;

            // The movement stores the signed delta, not the counted value.
            _dbContext.StockMovements.Add(new StockMovement
            {
                ProductId = item.ProductId,
                Quantity = delta,
                MovementType = MovementType.StockTake,
                CashierId = command.CashierId,
                ClientMovementId = Guid.NewGuid(),
                CreatedAt = DateTime.UtcNow
            });
        }

        // A single save writes the stock updates and movements together. It runs even when no
        // product changed.
        await _dbContext.SaveChangesAsync(cancellationToken);

        // No audit entry is written when every count matched or every id was unknown.
        if (countedProducts > 0)
        {
            await _auditLogger.LogAsync(
                command.CashierId,
                AuditActions.StockTakeCompleted,
                AuditCategories.Inventory,
                AuditEntities.StockTake,
                null,
                new { productosAjustados = countedProducts, totalLineas = command.Items.Count },
                $"Inventario aplicado: {countedProducts} productos ajustados.");
        }

        return countedProducts;
    }
}
