/*
 * Keeps an in-memory view of the SDC device by polling ISdcClient.GetStatusAsync: once right away
 * when StartAsync is called, then on a PeriodicTimer. The timer's interval comes from the
 * "Sdc.CheckIntervalSeconds" setting, or 10 seconds if that value is missing, not a number or not
 * positive. Each poll replaces the online flag, tax labels and snapshot together, and any
 * exception sets all three to offline values. After each poll, StatusChanged is raised when the
 * online flag flips and SnapshotChanged when the snapshot is not Equal to the previous one.
 * RefreshAsync runs the same poll on demand.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Domain.ValueObjects;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Infrastructure.Sdc;

public class SdcStatusMonitor : ISdcStatusMonitor
{
    private readonly IServiceProvider _serviceProvider;
    private PeriodicTimer? _timer;
    private CancellationTokenSource? _cts;
    private bool _isOnline;
    private List<TaxLabel> _taxLabels = new();
    private SdcStatusSnapshot _snapshot = SdcStatusSnapshot.Offline;

    public bool IsOnline => _isOnline;
    public IReadOnlyList<TaxLabel> TaxLabels => _taxLabels.AsReadOnly();
    public SdcStatusSnapshot Current => _snapshot;

    public event Action<bool>? StatusChanged;
    public event Action<SdcStatusSnapshot>? SnapshotChanged;

    public SdcStatusMonitor(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        // First check immediately
        await PollOnceAsync();

        // Read interval from settings, default 10s
        var intervalSeconds = 10;
        try
        {
            // The settings service comes from its own scope, which is disposed after the read; any
            // failure here, including a missing registration, keeps the 10-second default.
            using var scope = _serviceProvider.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            var intervalStr = await settings.GetAsync("Sdc.CheckIntervalSeconds", "10");
            if (int.TryParse(intervalStr, out var parsed) && parsed > 0)
                intervalSeconds = parsed;
        }
        catch
        {
            // Use default if settings unavailable
        }

        // A repeated StartAsync call cancels and disposes the previous token source and timer
        // first, which ends the earlier loop before new ones are created.
        _cts?.Cancel();
        _cts?.Dispose();
        _timer?.Dispose();

        // Linking to the caller's token lets either StopAsync or cancellation by the caller stop
        // the loop.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _timer = new PeriodicTimer(TimeSpan.FromSeconds(intervalSeconds));

        _ = Task.Run(async () =>
        {
            try
            {
                // WaitForNextTickAsync returns false once the timer is disposed and throws
                // OperationCanceledException once the token is cancelled; either one ends the
                // loop.
                while (await _timer.WaitForNextTickAsync(_cts.Token))
                {
                    try
                    {
                        await PollOnceAsync();
                    }
                    catch (Exception ex)
                    {
                        // A failing event handler must not end the polling loop.
                        System.Diagnostics.Trace.TraceError($"SDC status handler failed: {ex}");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Expected on shutdown
            }
        }, _cts.Token);
    }

    public Task StopAsync()
    {
        // The background loop is not awaited; cancelling and disposing only signal it to exit.
        _cts?.Cancel();
        _timer?.Dispose();
        _timer = null;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Performs a single immediate status poll.
    /// </summary>
    public Task RefreshAsync() => PollOnceAsync();

    private async Task PollOnceAsync()
    {
        // Values from before the poll are kept so that events fire only on a change; for example,
        // staying online across polls never raises StatusChanged.
        var previousState = _isOnline;
        var previousSnapshot = _snapshot;

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var sdcClient = scope.ServiceProvider.GetRequiredService<ISdcClient>();
            var response = await sdcClient.GetStatusAsync();

            _isOnline = response.IsOnline;
            _taxLabels = response.TaxRates
                .Select(r => new TaxLabel(r.Label, r.Name, r.Rate))
                .ToList();

            _snapshot = new SdcStatusSnapshot(
                IsReachable: true,
                State: response.State,
                IsCardPresent: response.IsCardPresent,
                IsCardLocked: response.IsCardLocked,
                IsPinRequired: response.IsPinRequired,
                IsInitialized: response.IsInitialized,
                IsAuditRequired: response.IsAuditRequired,
                IsExpired: response.IsExpired,
                SoftwareVersion: response.SoftwareVersion,
                DeviceSerialNumber: response.DeviceSerialNumber,
                Make: response.Make,
                Model: response.Model,
                Uid: response.Uid,
                LastInvoiceNumber: response.LastInvoiceNumber);
        }
        catch
        {
            // On failure the tax labels are cleared as well, so labels from an earlier poll do not
            // remain visible while offline.
            _isOnline = false;
            _taxLabels = new List<TaxLabel>();
            _snapshot = SdcStatusSnapshot.Offline;
        }

        if (previousState != _isOnline)
        {
            StatusChanged?.Invoke(_isOnline);
        }

        if (!previousSnapshot.Equals(_snapshot))
        {
            SnapshotChanged?.Invoke(_snapshot);
        }
    }
}
