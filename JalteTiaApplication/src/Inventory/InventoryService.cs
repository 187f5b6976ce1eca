using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Inventory;

/// <summary>
/// Handles all stock movement logic so that CompleteSaleHandler (and others)
/// isn't responsible for stock management directly.
///
/// Stock rules:
///   - Only deduct stock for items where StockTracked == true.
///   - Refunds return stock only when the original sale had tracked items.
///   - Every stock movement is recorded in StockMovement for full audit trail.
/// </summary>
public class InventoryService : IInventoryService
{
    private readonly IJalteTiaDbContext _dbContext;

    public InventoryService(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    private async Task<bool> IsStockTrackingEnabledAsync(CancellationToken cancellationToken)
    {
        var setting = await _dbContext.Settings
            .FirstOrDefaultAsync(s => s.Key == SettingKeys.StockTrackingEnabled, cancellationToken);

        // A missing row or any value other than "true" (case-insensitive) counts as disabled, so
        // tracking is off until the setting is explicitly enabled.
        return string.Equals(setting?.Value, "true", StringComparison.OrdinalIgnoreCase);
    }

    private async Task<bool> IsAutoDeductStockOnSaleEnabledAsync(CancellationToken cancellationToken)
    {
        var setting = await _dbContext.Settings
            .FirstOrDefaultAsync(s => s.Key == SettingKeys.AutoDeductStockOnSale, cancellationToken);

        // Same rule as the tracking flag: absent or non-"true" values disable automatic deduction.
        return string.Equals(setting?.Value, "true", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Called after a sale is finalised (cash received, BIR submitted, SI number assigned).
    /// Deducts stock for every tracked item in the sale.
    ///
    /// Uses a single SaveChangesAsync call — all modified Product rows and new StockMovement
    /// records are written atomically. If the save fails, the sale itself is not rolled back
    /// (sale completion is the source of truth for BIR), but stock will be off.
    /// </summary>
    public async Task DeductStockForSaleAsync(
        int saleId,
        int cashierId,
        CancellationToken cancellationToken = default)
    {
        // Both flags must be on; with either off, nothing is deducted and no movement is written.
        if (!await IsStockTrackingEnabledAsync(cancellationToken))
            return;

        if (!await IsAutoDeductStockOnSaleEnabledAsync(cancellationToken))
            return;

        var sale = await _dbContext.Sales
            .Include(s => s.Items)
            .FirstOrDefaultAsync(s => s.Id == saleId, cancellationToken);

        // An unknown sale id is ignored here, whereas the refund path throws on a missing original
        // sale.
        if (sale is null)
            return;

        var productIds = sale.Items.Where(i => i.ProductId.HasValue).Select(i => i.ProductId!.Value).Distinct().ToList();

        // Products that are no longer StockTracked are excluded, so an item flagged StockTracked
        // on the sale is still skipped if its product has since stopped being tracked.
        var products = await _dbContext.Products
            .Where(p => productIds.Contains(p.Id) && p.StockTracked)
            .ToListAsync(cancellationToken);

        var productLookup = products.ToDictionary(p => p.Id);

        // The item's own StockTracked flag and the product's current flag must both be true.
        // Repeated lines for one product each subtract and each get their own movement, e.g. two
        // lines of 3 take 6 off.
        foreach (var item in sale.Items.Where(i => i.StockTracked))
        {
            if (!productLookup.TryGetValue(item.ProductId!.Value, out var product))
                continue;

            // No floor is applied; stock can go negative when sales exceed recorded stock.
            product.CurrentStock -= item.Quantity;

            _dbContext.StockMovements.Add(new StockMovement
            {
                ProductId = item.ProductId.Value,
                Quantity = -item.Quantity,
                MovementType = MovementType.Sale,
                CashierId = cashierId,
                ReferenceId = saleId,
                CreatedAt = DateTime.UtcNow
            });
        }

        await _dbContext.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Called when a Refund sale is completed. Returns stock to inventory for
    /// any tracked items that were in the original sale.
    /// Records stock movements linked to the refund sale ID for full traceability.
    /// </summary>
    public async Task ReturnStockForRefundAsync(
        int originalSaleId,
        int refundSaleId,
        int cashierId,
        CancellationToken cancellationToken = default)
    {
        // Unlike deduction, returning stock ignores the auto-deduct setting and needs only
        // tracking enabled.
        if (!await IsStockTrackingEnabledAsync(cancellationToken))
            return;

        // Throws if the original sale does not exist, so the caller must pass a valid id.
        var originalSale = await _dbContext.Sales
            .Include(s => s.Items)
            .FirstAsync(s => s.Id == originalSaleId, cancellationToken);

        var productIds = originalSale.Items.Where(i => i.ProductId.HasValue).Select(i => i.ProductId!.Value).Distinct().ToList();

        var products = await _dbContext.Products
            .Where(p => productIds.Contains(p.Id) && p.StockTracked)
            .ToListAsync(cancellationToken);

        var productLookup = products.ToDictionary(p => p.Id);

        // Every tracked item of the original sale is returned in full, so the whole original
        // quantity comes back regardless of how much the refund covers.
        foreach (var item in originalSale.Items.Where(i => i.StockTracked))
        {
            if (!productLookup.TryGetValue(item.ProductId!.Value, out var product))
                continue;

            product.CurrentStock += item.Quantity;

            _dbContext.StockMovements.Add(new StockMovement
            {
                ProductId = item.ProductId.Value,
                Quantity = item.Quantity, // Positive — stock added back
                MovementType = MovementType.Refund,
                CashierId = cashierId,
                ReferenceId = refundSaleId,
                CreatedAt = DateTime.UtcNow
            });
        }

        await _dbContext.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Records stock movements for the items of an order marked as waste or void by kitchen.
    /// Does NOT re-add stock to Product.CurrentStock.
    ///
    /// Stock stays deducted (item was made). The StockMovement is the trail showing this.
    /// </summary>
    public async Task RecordWasteAsync(
        int orderId,
        int cashierId,
        CancellationToken cancellationToken = default)
    {
        if (!await IsStockTrackingEnabledAsync(cancellationToken))
            return;

        // Every item of the order is read; there is no filter on an item's waste or void state
        // here.
        var wasteItems = await _dbContext.OrderItems
            .Where(i => i.OrderId == orderId)
            .ToListAsync(cancellationToken);

        var productIds = wasteItems.Select(i => i.ProductId).Distinct().ToList();

        var trackedProductIds = (await _dbContext.Products
            .Where(p => productIds.Contains(p.Id) && p.StockTracked)
            .ToListAsync(cancellationToken))
            .Select(p => p.Id)
            .ToHashSet();

        foreach (var item in wasteItems)
        {
            // Only products tracked now are recorded; the quantity is logged but CurrentStock is
            // left as is.
            if (!trackedProductIds.Contains(item.ProductId))
                continue;

            _dbContext.StockMovements.Add(new StockMovement
            {
                ProductId = item.ProductId,
                Quantity = -item.Quantity, // Negative — waste movement
                MovementType = MovementType.WasteOrVoid,
                Reason = "Order item marked as waste/void by kitchen",
                CashierId = cashierId,
                ReferenceId = orderId,
                CreatedAt = DateTime.UtcNow
            });
        }

        await _dbContext.SaveChangesAsync(cancellationToken);
    }
}
