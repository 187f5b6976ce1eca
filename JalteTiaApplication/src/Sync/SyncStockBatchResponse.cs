namespace JalteTia.Application.Sync;

public record SyncStockBatchResponse(
    int Accepted,
    int Duplicates,
    int Rejected);
