namespace JalteTia.Application.Sync;

/// <summary>
/// Outcome of a backup upload attempt.
/// </summary>
public sealed record BackupUploadOutcome(
    bool Uploaded,
    bool Queued,
    DateTime? TriggeredAt,
    string Message);

/// <summary>
/// Builds a snapshot of the store's database and uploads it to the Host.
/// </summary>
public interface ISyncBackupService
{
    /// <summary>
    /// Uploaded or Queued tells whether the backup went now or waits for DrainQueueAsync.
    /// </summary>
    Task<BackupUploadOutcome> BuildAndUploadAsync(
        string? notes,
        CancellationToken ct = default);

    /// <summary>
    /// Retries backups that were queued instead of uploaded.
    /// </summary>
    Task DrainQueueAsync(CancellationToken ct = default);
}
