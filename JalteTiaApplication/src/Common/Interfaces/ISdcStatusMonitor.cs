using JalteTia.Domain.ValueObjects;

namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Monitors the SDC device online status.
/// </summary>
public interface ISdcStatusMonitor
{
    /// <summary>
    /// Gets a value indicating whether the SDC device is currently online.
    /// </summary>
    bool IsOnline { get; }

    /// <summary>
    /// Gets the current list of tax labels.
    /// </summary>
    IReadOnlyList<TaxLabel> TaxLabels { get; }

    /// <summary>
    /// Gets the latest status snapshot.
    /// </summary>
    Common.Models.SdcStatusSnapshot Current { get; }

    /// <summary>
    /// Emitted when the SDC online/offline status changes.
    /// </summary>
    event Action<bool> StatusChanged;

    /// <summary>
    /// Emitted when the status snapshot changes.
    /// </summary>
    event Action<Common.Models.SdcStatusSnapshot> SnapshotChanged;

    /// <summary>
    /// Starts monitoring.
    /// </summary>
    Task StartAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Stops monitoring.
    /// </summary>
    Task StopAsync();

    /// <summary>
    /// Refreshes the status.
    /// </summary>
    Task RefreshAsync();
}
