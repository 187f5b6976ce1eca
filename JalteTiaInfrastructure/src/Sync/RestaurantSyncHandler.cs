using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Central handler for restaurant sync, the counterpart of <see cref="HotelSyncHandler"/>.
/// Subscribes once to the <see cref="ISyncHubClient"/> and routes table pushes and non-hotel
/// floor pushes to the matching delta pulls, upserting the results into the local Floors and
/// Tables mirror. A table's live status is not part of the layout and is left as it is.
/// Watermarks: "Restaurant.FloorsLastSync" and "Restaurant.TablesLastSync".
/// </summary>
public class RestaurantSyncHandler
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ISyncApiClient _apiClient;
    private readonly ISyncHubClient _hubClient;
    private readonly ILogger<RestaurantSyncHandler> _logger;

    private bool _subscribed;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public RestaurantSyncHandler(
        IServiceScopeFactory scopeFactory,
        ISyncApiClient apiClient,
        ISyncHubClient hubClient,
        ILogger<RestaurantSyncHandler> logger)
    {
        _scopeFactory = scopeFactory;
        _apiClient = apiClient;
        _hubClient = hubClient;
        _logger = logger;
    }

    /// <summary>Hooks the hub events once per instance; later calls no-op.</summary>
    public void Subscribe()
    {
        if (_subscribed)
            return;
        _subscribed = true;

        _hubClient.TableChanged += OnTableChanged;
        _hubClient.FloorChanged += OnFloorChanged;
    }

    private void OnTableChanged(int storeId, int? tableId, int? originDeviceId)
        => _ = HandleAsync(originDeviceId, tablesToo: true);

    private void OnFloorChanged(int storeId, int? floorId, string kind, int? originDeviceId)
    {
        // Hotel floors belong to HotelSyncHandler; every other kind is a restaurant floor.
        if (kind == "Hotel")
            return;
        _ = HandleAsync(originDeviceId, tablesToo: false);
    }

    private async Task HandleAsync(int? originDeviceId, bool tablesToo)
    {
        // A push this device made itself is skipped.
        if (originDeviceId.HasValue && originDeviceId.Value == await GetLocalDeviceIdAsync())
            return;

        if (tablesToo)
            await PullTablesAndFloorsAsync();
        else
            await PullFloorsAsync();
    }

    private async Task<int> GetLocalDeviceIdAsync()
    {
        using var scope = _scopeFactory.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var raw = await settings.GetAsync("Sync.DeviceId");
        return int.TryParse(raw, out var id) ? id : 0;
    }

    /// <summary>Floors-only delta pull. No-op if no sync API URL is configured.</summary>
    public async Task PullFloorsAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            var (apiUrl, since) = await ReadAsync("Restaurant.FloorsLastSync", ct);
            if (string.IsNullOrWhiteSpace(apiUrl))
                return;

            var env = await _apiClient.GetRestaurantFloorsDeltaAsync(apiUrl, since ?? DateTime.MinValue, ct);

            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            await UpsertFloorsAsync(db, env.Items, ct);

            await db.SaveChangesAsync(ct);
            await WriteWatermarkAsync("Restaurant.FloorsLastSync", env.ServerNow, ct);
            _logger.LogInformation("Restaurant floors-only pull: {Count} floor(s)", env.Items.Count);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Restaurant floors pull failed");
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Tables plus floors, floors first so every table's floor row exists when both are saved
    /// together. No-op if no sync API URL is configured.
    /// </summary>
    public async Task PullTablesAndFloorsAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            var (url, tablesSince) = await ReadAsync("Restaurant.TablesLastSync", ct);
            var (_, floorsSince) = await ReadAsync("Restaurant.FloorsLastSync", ct);
            if (string.IsNullOrWhiteSpace(url))
                return;

            var floorsEnv = await _apiClient.GetRestaurantFloorsDeltaAsync(url, floorsSince ?? DateTime.MinValue, ct);
            var tablesEnv = await _apiClient.GetRestaurantTablesDeltaAsync(url, tablesSince ?? DateTime.MinValue, ct);

            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            await UpsertFloorsAsync(db, floorsEnv.Items, ct);

            foreach (var t in tablesEnv.Items)
            {
                var existing = await db.Tables.FirstOrDefaultAsync(x => x.Id == t.Id, ct);
                if (existing == null)
                {
                    existing = new Domain.Entities.Table { Id = t.Id };
                    db.Tables.Add(existing);
                }
                existing.FloorId = t.FloorId;
                existing.Name = t.Name;
                existing.Seats = t.Seats;
                existing.Shape = t.Shape;
                existing.PositionX = t.PositionX;
                existing.PositionY = t.PositionY;
                existing.Width = t.Width;
                existing.Height = t.Height;
                existing.IsActive = t.IsActive;
                existing.UpdatedAt = tablesEnv.ServerNow;
            }

            // The watermarks are written only after the save, so a failed save leaves them
            // unchanged and the next push fetches the same delta again.
            await db.SaveChangesAsync(ct);
            await WriteWatermarkAsync("Restaurant.TablesLastSync", tablesEnv.ServerNow, ct);
            await WriteWatermarkAsync("Restaurant.FloorsLastSync", floorsEnv.ServerNow, ct);
            _logger.LogInformation("Restaurant delta pulled: {Floors} floor(s), {Tables} table(s)",
                floorsEnv.Items.Count, tablesEnv.Items.Count);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Restaurant tables/floors pull failed");
        }
        finally
        {
            _gate.Release();
        }
    }

    private static async Task UpsertFloorsAsync(
        IJalteTiaDbContext db, IReadOnlyList<RestaurantFloorSyncDto> floors, CancellationToken ct)
    {
        foreach (var f in floors)
        {
            var existing = await db.Floors.FirstOrDefaultAsync(x => x.Id == f.Id, ct);
            if (existing == null)
            {
                db.Floors.Add(new Domain.Entities.Floor { Id = f.Id, Name = f.Name, SortOrder = f.SortOrder });
            }
            else
            {
                existing.Name = f.Name;
                existing.SortOrder = f.SortOrder;
            }
        }
    }

    private async Task<(string? ApiUrl, DateTime? Watermark)> ReadAsync(string watermarkKey, CancellationToken ct)
    {
        using var scope = _scopeFactory.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var apiUrl = await settings.GetAsync("Sync.ApiUrl");
        var raw = await settings.GetAsync(watermarkKey);
        DateTime? since = null;
        if (!string.IsNullOrWhiteSpace(raw)
            && DateTime.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture,
                                  System.Globalization.DateTimeStyles.RoundtripKind, out var parsed))
        {
            since = parsed;
        }
        return (apiUrl, since);
    }

    private async Task WriteWatermarkAsync(string key, DateTime timestamp, CancellationToken ct)
    {
        using var scope = _scopeFactory.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        await settings.SetAsync(key, timestamp.ToString("O", System.Globalization.CultureInfo.InvariantCulture));
    }
}
