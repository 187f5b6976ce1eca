namespace JalteTia.Application.Sync;

/// <summary>
/// Uploader for stock movements, with a retry queue.
/// </summary>
public interface IStockSyncService
{
    /// <summary>
    /// Identified by local movement id; retried by DrainQueueAsync when it fails.
    /// </summary>
    Task PushMovementAsync(int movementId, CancellationToken ct = default);
    Task DrainQueueAsync(CancellationToken ct = default);

    /// <summary>
    /// Completes a stock take on the Host.
    /// </summary>
    Task<bool> CompleteStockTakeAsync(SyncStockTakeCommand command, CancellationToken ct = default);

    /// <summary>
    /// Pulls per-store stock from the Host.
    /// </summary>
    Task<bool> PullStoreStockAsync(CancellationToken ct = default);
}
