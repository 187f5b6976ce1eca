namespace JalteTia.Application.Sync;

/// <summary>
/// Uploader for cash-shift events, with a retry queue.
/// </summary>
public interface IShiftSyncService
{
    /// <summary>
    /// Identified by local shift id; retried by DrainQueueAsync when it fails.
    /// </summary>
    Task PushShiftAsync(int shiftId, CancellationToken ct = default);
    Task DrainQueueAsync(CancellationToken ct = default);
}
