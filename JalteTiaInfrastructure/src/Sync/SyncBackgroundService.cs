using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Starts and wires the sync pieces; the program calls <see cref="StartAsync"/> once at start-up
/// and <see cref="StopAsync"/> on exit.
/// - hub messages go to the matching pulls (catalog, cashiers, customers, suppliers, stock,
///   org metadata); the hotel, stay and restaurant handlers subscribe themselves; a
///   DeviceBlocked message raises <see cref="IDeviceBlockedNotifier"/>; ForceResync runs the
///   full pulls and then every registered delta pull;
/// - the delta pulls are registered with <see cref="IResyncCoordinator"/> for reconnects;
/// - the audit and stock batch uploaders are started;
/// - the status monitor is started; it connects the hub once the device is authorised;
/// - every minute, while sync is enabled and activated, the retry queues are drained.
/// </summary>
public class SyncBackgroundService
{
    private static readonly TimeSpan DrainInterval = TimeSpan.FromMinutes(1);

    private readonly IServiceProvider _serviceProvider;
    private readonly ISyncHubClient _hub;
    private readonly IResyncCoordinator _resync;
    private readonly ILogger<SyncBackgroundService> _logger;
    private bool _wired;
    private CancellationTokenSource? _cts;
    private Task? _loop;

    public SyncBackgroundService(
        IServiceProvider serviceProvider,
        ISyncHubClient hub,
        IResyncCoordinator resync,
        ILogger<SyncBackgroundService> logger)
    {
        _serviceProvider = serviceProvider;
        _hub = hub;
        _resync = resync;
        _logger = logger;
    }

    public async Task StartAsync(CancellationToken ct = default)
    {
        if (_loop != null && !_loop.IsCompleted)
            return;

        Wire();

        await _serviceProvider.GetRequiredService<AuditBatchUploader>().StartAsync();
        await _serviceProvider.GetRequiredService<StockBatchUploader>().StartAsync();

        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var token = _cts.Token;
        _loop = Task.Run(() => DrainLoopAsync(token), token);

        // The first poll runs here; a back office that cannot be reached is only reported as an
        // error status.
        try { await _serviceProvider.GetRequiredService<ISyncStatusMonitor>().StartAsync(token); }
        catch (Exception ex) { _logger.LogWarning(ex, "Sync status monitor start failed"); }
    }

    public async Task StopAsync()
    {
        if (_cts == null)
            return;
        _cts.Cancel();
        try { if (_loop != null) await _loop; } catch { }
        _cts.Dispose();
        _cts = null;
        _loop = null;

        await _serviceProvider.GetRequiredService<ISyncStatusMonitor>().StopAsync();
        await _serviceProvider.GetRequiredService<AuditBatchUploader>().StopAsync();
        await _serviceProvider.GetRequiredService<StockBatchUploader>().StopAsync();
        await _hub.StopAsync();
    }

    private void Wire()
    {
        if (_wired)
            return;
        _wired = true;

        var sp = _serviceProvider;
        var catalog = sp.GetRequiredService<ICatalogSyncService>();
        var cashiers = sp.GetRequiredService<ICashierSyncService>();
        var customers = sp.GetRequiredService<ICustomerSyncService>();
        var suppliers = sp.GetRequiredService<ISupplierSyncService>();
        var orgMetadata = sp.GetRequiredService<IOrgMetadataSyncService>();
        var stock = sp.GetRequiredService<StockPullService>();
        var hotel = sp.GetRequiredService<HotelSyncHandler>();
        var restaurant = sp.GetRequiredService<RestaurantSyncHandler>();
        var blocked = sp.GetRequiredService<IDeviceBlockedNotifier>();

        _hub.CatalogChanged += types => Run("catalog", () => catalog.HandleCatalogChangedAsync(types));
        _hub.CashiersChanged += () => Run("cashiers", () => cashiers.HandleCashiersChangedAsync());
        _hub.CustomersChanged += () => Run("customers", () => customers.HandleCustomersDeltaAsync());
        _hub.SuppliersChanged += () => Run("suppliers", () => suppliers.HandleSuppliersChangedAsync());
        _hub.StockChanged += _ => Run("stock", () => stock.PullAsync());
        _hub.StockLow += (productId, current, minimum) =>
        {
            _logger.LogWarning("Stock low for product {ProductId}: {Current} (minimum {Minimum})", productId, current, minimum);
            Run("stock", () => stock.PullAsync());
        };
        _hub.OrgMetadataChanged += () => Run("org metadata", () => orgMetadata.HandleOrgMetadataChangedAsync());
        _hub.DeviceBlocked += blocked.Raise;
        _hub.ForceResync += () => Run("full resync", async () =>
        {
            await catalog.FullPullAsync();
            await suppliers.FullPullAsync();
            await cashiers.FullPullAsync();
            await customers.FullPullAsync();
            await _resync.OnReconnectedAsync();
        });

        hotel.Subscribe();
        sp.GetRequiredService<StaySyncHandler>().Subscribe();
        restaurant.Subscribe();

        _resync.RegisterDeltaPull(ct => catalog.HandleCatalogChangedAsync(Array.Empty<string>(), ct));
        _resync.RegisterDeltaPull(ct => suppliers.HandleSuppliersChangedAsync(ct));
        _resync.RegisterDeltaPull(ct => cashiers.HandleCashiersChangedAsync(ct));
        _resync.RegisterDeltaPull(ct => customers.HandleCustomersDeltaAsync(ct));
        _resync.RegisterDeltaPull(ct => stock.PullAsync(ct));
        _resync.RegisterDeltaPull(ct => orgMetadata.HandleOrgMetadataChangedAsync(ct));
        _resync.RegisterDeltaPull(ct => hotel.PullRoomsAndFloorsAsync(ct));
        _resync.RegisterDeltaPull(ct => hotel.PullCatalogsAsync(ct));
        _resync.RegisterDeltaPull(ct => hotel.PullRoomRateOverridesAsync(ct));
        _resync.RegisterDeltaPull(ct => restaurant.PullTablesAndFloorsAsync(ct));
    }

    /// <summary>Hub events are void, so each pull runs detached and logs its own failure.</summary>
    private void Run(string what, Func<Task> pull)
    {
        _ = Task.Run(async () =>
        {
            try { await pull(); }
            catch (Exception ex) { _logger.LogWarning(ex, "Sync {What} pull failed", what); }
        });
    }

    private async Task DrainLoopAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try { await DrainOnceAsync(token); }
            catch (OperationCanceledException) { break; }
            catch (Exception ex) { _logger.LogWarning(ex, "Sync queue drain failed"); }

            try { await Task.Delay(DrainInterval, token); }
            catch (OperationCanceledException) { break; }
        }
    }

    /// <summary>Retries every queued push; each queue is drained on its own.</summary>
    public async Task DrainOnceAsync(CancellationToken ct = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var sp = scope.ServiceProvider;
        var settings = sp.GetRequiredService<ISettingsService>();
        var enabled = await settings.GetAsync("Sync.Enabled", "false") ?? "false";
        var activated = await settings.GetAsync("Sync.IsActivated", "false") ?? "false";
        if (!string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(activated, "true", StringComparison.OrdinalIgnoreCase))
            return;

        var drains = new (string Name, Func<Task> Drain)[]
        {
            ("invoices", () => sp.GetRequiredService<IInvoiceSyncService>().DrainQueueAsync(ct)),
            ("shifts", () => sp.GetRequiredService<IShiftSyncService>().DrainQueueAsync(ct)),
            ("stock movements", () => sp.GetRequiredService<IStockSyncService>().DrainQueueAsync(ct)),
            ("stays", () => sp.GetRequiredService<IStaySyncService>().DrainQueueAsync(ct)),
            ("housekeeping", () => sp.GetRequiredService<IHousekeepingPushService>().DrainQueueAsync(ct)),
            ("table status", () => sp.GetRequiredService<ITableStatusPushService>().DrainQueueAsync(ct)),
            ("backups", () => sp.GetRequiredService<ISyncBackupService>().DrainQueueAsync(ct)),
        };
        foreach (var (name, drain) in drains)
        {
            try { await drain(); }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
            catch (Exception ex) { _logger.LogWarning(ex, "Sync {Queue} queue drain failed", name); }
        }
    }
}
