/*
 * A server-timestamped list of each product's current stock, optional minimum level and last
 * update time.
 */
namespace JalteTia.Application.Sync;

public record SyncStoreStockDeltaResponse(
    DateTime ServerTimestamp,
    List<SyncStoreStockDeltaItem> Items);

public record SyncStoreStockDeltaItem(
    int ProductId,
    decimal CurrentStock,
    decimal? MinStockLevel,
    DateTime UpdatedAt);
