namespace JalteTia.Application.Sync;

/// <summary>
/// Cross-project surface for the sync status.
/// </summary>
public interface ISyncStatusMonitor
{
    /// <summary>
    /// Most recent status; StatusChanged reports each new one.
    /// </summary>
    SyncStatusSnapshot Current { get; }

    event Action<SyncStatusSnapshot>? StatusChanged;

    Task StartAsync(CancellationToken ct = default);

    Task StopAsync();

    /// <summary>
    /// Force a one-shot status check.
    /// </summary>
    Task RefreshAsync(CancellationToken ct = default);
}
