namespace JalteTia.Application.Sync;

/// <summary>
/// CashierId and CashierName may be null; Reason is required, Reference optional.
/// </summary>
public record SyncStockMovementPushDto(
    Guid ClientMovementId,
    int ProductId,
    decimal Quantity,
    string MovementType,
    string Source,
    int? CashierId,
    string? CashierName,
    string Reason,
    string? Reference,
    DateTime OccurredAt);

public record SyncStockMovementPushResponse(
    long Id,
    decimal NewStock,
    bool AlreadyExisted);
