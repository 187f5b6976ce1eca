namespace JalteTia.Application.Sync;

/// <summary>
/// Builds a snapshot of the store's database and uploads it to the Host.
/// </summary>
public interface ISyncBackupService
{
    /// <summary>
    /// Success or Queued tells whether the backup went now or waits for DrainQueueAsync.
    /// </summary>
    Task<BackupUploadOutcome> BuildAndUploadAsync(
        string? notes,
        CancellationToken ct = default);

    /// <summary>
    /// Retries backups that were queued instead of uploaded.
    /// </summary>
    Task DrainQueueAsync(CancellationToken ct = default);
}
