namespace JalteTia.Application.Sync;

public record SyncAuditEntryDto(
    int? CashierLocalId,
    DateTime OccurredAt,
    string EventType,
    string EntityType,
    string? EntityLocalId,
    string? Details);

public record SyncAuditBatchResponse(
    int Accepted,
    int Duplicates,
    int Rejected);
