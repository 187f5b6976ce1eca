namespace JalteTia.Application.Sync;

/// <summary>
/// Coordinates client-side resync after a reconnect by running the
/// registered delta pulls.
/// </summary>
public interface IResyncCoordinator
{
    /// <summary>
    /// Runs every callback registered through RegisterDeltaPull.
    /// </summary>
    Task OnReconnectedAsync(CancellationToken ct = default);

    /// <summary>
    /// Each callback is a delta pull to repeat on reconnect.
    /// </summary>
    void RegisterDeltaPull(
        Func<CancellationToken, Task> callback);

    /// <summary>
    /// Raised when the mirror is found out of date.
    /// </summary>
    event Action? StaleSyncDetected;
}
