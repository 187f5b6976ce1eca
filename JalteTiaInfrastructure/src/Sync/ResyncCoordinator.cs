using JalteTia.Application.Sync;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Holds the delta pulls to repeat after the hub reconnects. Pushes sent while the connection was
/// down are lost, so every mirror may be behind and each registered pull runs once more.
/// </summary>
public class ResyncCoordinator : IResyncCoordinator
{
    private readonly ILogger<ResyncCoordinator> _logger;
    private readonly List<Func<CancellationToken, Task>> _pulls = new();
    private readonly object _lock = new();

    public event Action? StaleSyncDetected;

    public ResyncCoordinator(ILogger<ResyncCoordinator> logger)
    {
        _logger = logger;
    }

    public void RegisterDeltaPull(Func<CancellationToken, Task> callback)
    {
        lock (_lock) _pulls.Add(callback);
    }

    /// <summary>
    /// Runs the pulls one after another; one failing pull is logged and does not stop the others.
    /// </summary>
    public async Task OnReconnectedAsync(CancellationToken ct = default)
    {
        Func<CancellationToken, Task>[] pulls;
        lock (_lock) pulls = _pulls.ToArray();

        StaleSyncDetected?.Invoke();
        foreach (var pull in pulls)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                await pull(ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Resync delta pull failed");
            }
        }
        _logger.LogInformation("Resync after reconnect ran {Count} delta pull(s)", pulls.Length);
    }
}
