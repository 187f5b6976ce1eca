namespace JalteTia.Application.Sync;

/// <summary>
/// CashierId and CashierName may be null; Reason is required, ReferenceId optional.
/// </summary>
public record SyncStockMovementPushDto(
    Guid ClientMovementId,
    int ProductId,
    decimal Quantity,
    string MovementType,
    string Origin,
    int? CashierId,
    string? CashierName,
    string Reason,
    string? ReferenceId,
    DateTime SourceCreatedAt);

public record SyncStockMovementPushResponse(
    long Id,
    decimal NewStock,
    bool AlreadyExisted);
