/*
 * Records for a stock-take session: per-product counted quantities, plus optional cashier details.
 */
namespace JalteTia.Application.Sync;

public record SyncStockTakeCount(int ProductId, decimal CountedQuantity);

public record SyncStockTakeCommand(
    Guid SessionId,
    List<SyncStockTakeCount> Counts,
    int? CashierId,
    string? CashierName);
