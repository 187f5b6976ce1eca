namespace JalteTia.Application.Sync;

/// <summary>
/// A closed shift for the Host; PaymentTotalsJson maps payment type to total.
/// </summary>
public record SyncShiftPushDto(
    int LocalShiftId,
    int? CashierLocalId,
    string? CashierName,
    DateTime OpenedAt,
    DateTime ClosedAt,
    decimal OpeningFloat,
    decimal ExpectedCash,
    decimal CountedCash,
    decimal Discrepancy,
    decimal TotalSales,
    decimal TotalReturns,
    int SalesCount,
    string PaymentTotalsJson);

public record SyncShiftPushResponse(int Id);
