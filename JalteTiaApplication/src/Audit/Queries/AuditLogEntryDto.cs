namespace JalteTia.Application.Audit.Queries;

/// <summary>
/// One audit entry; CashierName is null when the entry has no cashier or the cashier is unknown.
/// </summary>
public record AuditLogEntryDto(
    int Id,
    int? CashierId,
    string? CashierName,
    string EventType,
    string EntityType,
    string EntityId,
    string? Details,
    DateTime Timestamp);
