using System.Security.Cryptography.X509Certificates;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Enums;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// SignalR connection to the back office hub at "Sync.ApiUrl" + <see cref="HubPath"/>. Each hub
/// message has the name of the matching event and is raised as that event. The connection
/// reconnects on its own; after a reconnect the registered delta pulls run again
/// (<see cref="IResyncCoordinator"/>), because pushes sent while it was down are lost.
/// A DeviceBlocked message leaves the client Blocked and closes the connection.
/// </summary>
public sealed class SyncHubClient : ISyncHubClient
{
    public const string HubPath = "/hubs/sync";

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ISyncCertificateService _certificates;
    private readonly IResyncCoordinator _resync;
    private readonly ILogger<SyncHubClient> _logger;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private HubConnection? _connection;
    private SyncHubState _state = SyncHubState.Disconnected;

    public SyncHubClient(
        IServiceScopeFactory scopeFactory,
        ISyncCertificateService certificates,
        IResyncCoordinator resync,
        ILogger<SyncHubClient> logger)
    {
        _scopeFactory = scopeFactory;
        _certificates = certificates;
        _resync = resync;
        _logger = logger;
    }

    public SyncHubState State => _state;

    public event Action<SyncHubState>? StateChanged;
    public event Action<string[]>? CatalogChanged;
    public event Action? CashiersChanged;
    public event Action? CustomersChanged;
    public event Action? SuppliersChanged;
    public event Action<int[]>? StockChanged;
    public event Action<int, decimal, decimal>? StockLow;
    public event Action? ForceResync;
    public event Action? DeviceBlocked;
    public event Action<int, int?, int?>? RoomChanged;
    public event Action<int?, int?>? HotelCatalogChanged;
    public event Action<PropertyKind?>? PropertyKindChanged;
    public event Action<int, int?, int?>? TableChanged;
    public event Action<int, int?, string, int?>? FloorChanged;
    public event Action<int, int?>? StaysChanged;
    public event Action? RoomRateOverridesChanged;
    public event Action? OrgMetadataChanged;

    /// <summary>
    /// Connects once; a call while connecting or connected does nothing. A failed start is logged
    /// and leaves the state Disconnected, so the status monitor tries again on its next poll.
    /// </summary>
    public async Task StartAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            if (_state is SyncHubState.Connecting or SyncHubState.Connected or SyncHubState.Reconnecting)
                return;

            string? apiUrl;
            using (var scope = _scopeFactory.CreateScope())
                apiUrl = await scope.ServiceProvider.GetRequiredService<ISettingsService>().GetAsync("Sync.ApiUrl");
            if (string.IsNullOrWhiteSpace(apiUrl))
                return;

            if (_connection != null)
                await _connection.DisposeAsync();
            _connection = Build(apiUrl.TrimEnd('/') + HubPath);

            SetState(SyncHubState.Connecting);
            try
            {
                await _connection.StartAsync(ct);
                SetState(SyncHubState.Connected);
                _logger.LogInformation("Sync hub connected");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Sync hub connection failed");
                SetState(SyncHubState.Disconnected);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task StopAsync()
    {
        await _gate.WaitAsync();
        try
        {
            if (_connection != null)
            {
                await _connection.DisposeAsync();
                _connection = null;
            }
            if (_state != SyncHubState.Blocked)
                SetState(SyncHubState.Disconnected);
        }
        finally
        {
            _gate.Release();
        }
    }

    private HubConnection Build(string hubUrl)
    {
        var connection = new HubConnectionBuilder()
            .WithUrl(hubUrl, options => options.ClientCertificates = new X509CertificateCollection { _certificates.LoadForTransport() })
            .WithAutomaticReconnect()
            .AddJsonProtocol(options =>
            {
                foreach (var converter in SyncApiClient.JsonOptions.Converters)
                    options.PayloadSerializerOptions.Converters.Add(converter);
            })
            .Build();

        connection.On<string[]>(nameof(CatalogChanged), types => CatalogChanged?.Invoke(types));
        connection.On(nameof(CashiersChanged), () => CashiersChanged?.Invoke());
        connection.On(nameof(CustomersChanged), () => CustomersChanged?.Invoke());
        connection.On(nameof(SuppliersChanged), () => SuppliersChanged?.Invoke());
        connection.On<int[]>(nameof(StockChanged), ids => StockChanged?.Invoke(ids));
        connection.On<int, decimal, decimal>(nameof(StockLow), (id, current, min) => StockLow?.Invoke(id, current, min));
        connection.On(nameof(ForceResync), () => ForceResync?.Invoke());
        connection.On(nameof(DeviceBlocked), OnDeviceBlocked);
        connection.On<int, int?, int?>(nameof(RoomChanged), (store, room, origin) => RoomChanged?.Invoke(store, room, origin));
        connection.On<int?, int?>(nameof(HotelCatalogChanged), (store, origin) => HotelCatalogChanged?.Invoke(store, origin));
        connection.On<PropertyKind?>(nameof(PropertyKindChanged), kind => PropertyKindChanged?.Invoke(kind));
        connection.On<int, int?, int?>(nameof(TableChanged), (store, table, origin) => TableChanged?.Invoke(store, table, origin));
        connection.On<int, int?, string, int?>(nameof(FloorChanged), (store, floor, kind, origin) => FloorChanged?.Invoke(store, floor, kind, origin));
        connection.On<int, int?>(nameof(StaysChanged), (store, origin) => StaysChanged?.Invoke(store, origin));
        connection.On(nameof(RoomRateOverridesChanged), () => RoomRateOverridesChanged?.Invoke());
        connection.On(nameof(OrgMetadataChanged), () => OrgMetadataChanged?.Invoke());

        connection.Reconnecting += _ =>
        {
            SetState(SyncHubState.Reconnecting);
            return Task.CompletedTask;
        };
        connection.Reconnected += async _ =>
        {
            SetState(SyncHubState.Connected);
            try { await _resync.OnReconnectedAsync(); }
            catch (Exception ex) { _logger.LogWarning(ex, "Resync after reconnect failed"); }
        };
        connection.Closed += ex =>
        {
            if (ex != null) _logger.LogWarning(ex, "Sync hub connection closed");
            if (_state != SyncHubState.Blocked) SetState(SyncHubState.Disconnected);
            return Task.CompletedTask;
        };
        return connection;
    }

    private void OnDeviceBlocked()
    {
        SetState(SyncHubState.Blocked);
        DeviceBlocked?.Invoke();
        // Stopped from outside the handler, which must return before the connection can close.
        var connection = _connection;
        if (connection != null)
            _ = Task.Run(() => connection.StopAsync());
    }

    private void SetState(SyncHubState state)
    {
        if (_state == state) return;
        _state = state;
        StateChanged?.Invoke(state);
    }
}
