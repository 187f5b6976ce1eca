using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Settings.Commands;
using JalteTia.Application.Sync;
using JalteTia.Application.Sync.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Singleton background monitor that periodically polls the back office for this device's
/// authorization status, starts the SignalR connection, and exposes the current snapshot
/// through <see cref="Current"/>.
///
/// Responsibilities:
/// - Poll every 30 seconds (PeriodicTimer) and on demand via <see cref="RefreshAsync"/>
/// - Start the SignalR connection when the device is Authorized
/// - Raise <see cref="StatusChanged"/> when the status, device name or message changes so the UI can react
/// </summary>
public class SyncStatusMonitor : ISyncStatusMonitor
{
    private readonly IServiceProvider _serviceProvider;
    private readonly object _lock = new();
    private CancellationTokenSource? _cts;
    private PeriodicTimer? _timer;

    /// <summary>Last known snapshot. Updated after every poll or refresh.</summary>
    public SyncStatusSnapshot Current { get; private set; }

    /// <summary>Fires whenever the status, device name or message of the snapshot changes.</summary>
    public event Action<SyncStatusSnapshot>? StatusChanged;

    public SyncStatusMonitor(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        Current = new SyncStatusSnapshot(
            SyncStatus.Disabled, null, null, null, null, null, null, null);
    }

    /// <summary>Start the periodic poll loop, restarting it if already running.</summary>
    public async Task StartAsync(CancellationToken ct = default)
    {
        CancellationToken token;
        PeriodicTimer timer;
        lock (_lock)
        {
            // A restart cancels the previous loop's token and disposes its timer before replacing
            // them, so at most one loop keeps ticking; the old loop exits on its own, whichever
            // way it notices first.
            _cts?.Cancel();
            _timer?.Dispose();
            // Linked to the caller's token, so cancelling either the caller's token or _cts stops
            // the loop.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            _timer = new PeriodicTimer(TimeSpan.FromSeconds(30));
            token = _cts.Token;
            timer = _timer;
        }

        // Immediate first poll before the interval begins
        await PollOnceAsync(token);

        // Start the background loop (fire and forget — lifetime managed by StopAsync)
        _ = Task.Run(async () =>
        {
            try
            {
                // WaitForNextTickAsync returns false once the timer is disposed and throws when
                // the token is cancelled, so both StopAsync and a restart end this loop; only
                // OperationCanceledException is swallowed.
                while (await timer.WaitForNextTickAsync(token))
                    await PollOnceAsync(token);
            }
            catch (OperationCanceledException) { /* normal shutdown */ }
        }, token);
    }

    /// <summary>Stop the poll loop. Safe to call when not running.</summary>
    public Task StopAsync()
    {
        lock (_lock)
        {
            _cts?.Cancel();
            _timer?.Dispose();
            _timer = null;
        }
        return Task.CompletedTask;
    }

    /// <summary>Force an immediate poll outside the normal 30s interval cadence.</summary>
    public async Task RefreshAsync(CancellationToken ct = default)
    {
        await PollOnceAsync(ct);
    }

    // ── Private poll logic ────────────────────────────────────────────────────

    private async Task PollOnceAsync(CancellationToken ct)
    {
        // Captured before any await so the change check and the error fallbacks compare against
        // the snapshot as it was when this poll began; concurrent polls can still overwrite each
        // other's Current.
        var previous = Current;
        SyncStatusSnapshot next;

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var settings    = scope.ServiceProvider.GetRequiredService<Application.Common.Interfaces.ISettingsService>();

            // A missing key and a stored null both count as "false", so the device stays Disabled
            // until both flags read "true" in any letter case.
            var enabled      = await settings.GetAsync("Sync.Enabled",     "false") ?? "false";
            var activated    = await settings.GetAsync("Sync.IsActivated", "false") ?? "false";
            var apiUrl       = await settings.GetAsync("Sync.ApiUrl");

            // Not enabled or not configured
            if (!string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(activated, "true", StringComparison.OrdinalIgnoreCase) ||
                string.IsNullOrWhiteSpace(apiUrl))
            {
                next = new SyncStatusSnapshot(
                    SyncStatus.Disabled, null, null, null, null, apiUrl, null, null);
            }
            else
            {
                var apiClient = scope.ServiceProvider.GetRequiredService<ISyncApiClient>();
                var result    = await apiClient.GetStatusAsync(apiUrl, ct);

                switch (result.Outcome)
                {
                    // Registered with a null Profile matches no case here and falls through to
                    // default, reporting Error with the cached identity.
                    case SyncStatusCheckOutcome.Registered when result.Profile is { } p:
                    {
                        // Retired and Revoked both unlink the device and clear every field,
                        // including ApiUrl and LastSyncAt, unlike the Disabled snapshot built from
                        // settings, which keeps apiUrl.
                        if (string.Equals(p.Status, "Retired", StringComparison.OrdinalIgnoreCase))
                        {
                            var mediator = scope.ServiceProvider.GetRequiredService<ISender>();
                            await mediator.Send(new UnchainFromSyncCommand(), ct);
                            next = new SyncStatusSnapshot(
                                SyncStatus.Disabled, null, null, null, null, null, null,
                                "This device was retired by the back office and has been unchained.");
                            break;
                        }

                        // Blocked keeps the identity for display but neither persists the profile
                        // nor starts the hub connection.
                        if (string.Equals(p.Status, "Blocked", StringComparison.OrdinalIgnoreCase))
                        {
                            next = new SyncStatusSnapshot(
                                SyncStatus.Blocked, p.Name, p.StoreName, p.Id, p.LicenseTier,
                                apiUrl, DateTime.UtcNow, "This device is blocked by the back office.");
                            break;
                        }

                        next = new SyncStatusSnapshot(
                            SyncStatus.Authorized, p.Name, p.StoreName, p.Id, p.LicenseTier,
                            apiUrl, DateTime.UtcNow, null);

                        // Keep stored identity in sync with latest back-office data
                        await PersistProfileAsync(settings, scope, p);

                        // Start SignalR if not already connected
                        var hub = scope.ServiceProvider.GetRequiredService<ISyncHubClient>();
                        // The start task is not awaited, so a poll never waits on the connection,
                        // and a failed start surfaces only through the hub's state on a later
                        // poll. A hub left Blocked by an earlier DeviceBlocked message starts again
                        // once the back office reports the device authorised; a connecting or
                        // connected hub is left alone.
                        if (hub.State is SyncHubState.Disconnected or SyncHubState.Blocked)
                            _ = hub.StartAsync(ct);
                        break;
                    }

                    case SyncStatusCheckOutcome.Revoked:
                    {
                        // Identity wiped
                        var mediator = scope.ServiceProvider.GetRequiredService<ISender>();
                        await mediator.Send(new UnchainFromSyncCommand(), ct);

                        next = new SyncStatusSnapshot(
                            SyncStatus.Disabled, null, null, null, null, null, null,
                            "This device is no longer registered with the back office.");
                        break;
                    }

                    default:
                    {
                        // Indeterminate result: fall back to the cached profile and report the error.
                        var deviceName   = await settings.GetAsync("Sync.DeviceName");
                        var storeName    = await settings.GetAsync("Sync.StoreName");
                        var deviceIdStr  = await settings.GetAsync("Sync.DeviceId");
                        // A missing or non-numeric stored id becomes null rather than failing the
                        // poll.
                        int? deviceId    = int.TryParse(deviceIdStr, out var did) ? did : null;
                        var licenseTier  = await settings.GetAsync("Sync.LicenseTier");

                        next = new SyncStatusSnapshot(
                            SyncStatus.Error, deviceName, storeName, deviceId, licenseTier,
                            apiUrl, previous.LastSyncAt, result.Error);
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Preserve cached identity so the UI doesn't lose device name on transient network errors
            next = new SyncStatusSnapshot(
                SyncStatus.Error,
                previous.DeviceName, previous.StoreName, previous.DeviceId,
                previous.LicenseTier, previous.ApiUrl, previous.LastSyncAt, ex.Message);
        }

        Current = next;

        // Only status, device name and message are compared, so a poll that refreshes only
        // LastSyncAt, store name or licence tier updates Current without raising StatusChanged.
        if (previous.Status    != next.Status    ||
            previous.DeviceName != next.DeviceName ||
            previous.Message    != next.Message)
        {
            // Invoked on whichever thread ran the poll, which may be a thread-pool thread from the
            // background loop, so handlers must marshal to the UI themselves.
            StatusChanged?.Invoke(next);
        }
    }

    private static async Task PersistProfileAsync(
        ISettingsService settings,
        IServiceScope scope,
        SyncDeviceProfile p)
    {
        var mediator = scope.ServiceProvider.GetRequiredService<ISender>();

        // These sends take no cancellation token, so once started they run to completion even if
        // the poll is cancelled.
        await mediator.Send(new SaveSettingCommand("Sync.DeviceName", p.Name));
        await mediator.Send(new SaveSettingCommand("Sync.StoreName", p.StoreName));
        await mediator.Send(new SaveSettingCommand("Sync.StoreId", p.StoreId.ToString()));
        await mediator.Send(new SaveSettingCommand("Sync.DeviceId",  p.Id.ToString()));
        // A null tier leaves any previously saved tier in place instead of clearing it.
        if (p.LicenseTier != null)
            await mediator.Send(new SaveSettingCommand("Sync.LicenseTier", p.LicenseTier));
    }
}
