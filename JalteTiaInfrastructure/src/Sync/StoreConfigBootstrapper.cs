using JalteTia.Application.Common.Helpers;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// First-run setup of the store layout from the back office: the current hotel and restaurant
/// layout is saved as a JSON file in the given folder, the back office's snapshot is fetched, and
/// only then are the local layout tables emptied and filled from the snapshot. The property kind
/// in the snapshot goes to "Store.PropertyKind", as HotelSyncHandler stores it.
/// </summary>
public class StoreConfigBootstrapper : IStoreConfigBootstrapper
{
    private readonly IJalteTiaDbContext _db;
    private readonly ISettingsService _settings;
    private readonly ISyncApiClient _apiClient;
    private readonly ILogger<StoreConfigBootstrapper> _logger;

    public StoreConfigBootstrapper(
        IJalteTiaDbContext db,
        ISettingsService settings,
        ISyncApiClient apiClient,
        ILogger<StoreConfigBootstrapper> logger)
    {
        _db = db;
        _settings = settings;
        _apiClient = apiClient;
        _logger = logger;
    }

    public async Task<BootstrapResult> RunAsync(string appDataDir, CancellationToken ct = default)
    {
        string? backupPath = null;
        try
        {
            var apiUrl = await _settings.GetAsync("Sync.ApiUrl");
            if (string.IsNullOrWhiteSpace(apiUrl))
                return new BootstrapResult(false, "No back office URL (Sync.ApiUrl) is configured.", null, 0);

            backupPath = await HotelLayoutBackup.ExportAsync(_db, appDataDir, ct);

            // Fetched before anything is wiped, so a missing snapshot leaves the layout in place.
            var snapshot = await _apiClient.GetStoreConfigSnapshotAsync(apiUrl, ct);
            if (snapshot is null)
                return new BootstrapResult(false, "The back office has no store configuration for this device.", backupPath, 0);

            var wiped = await WipeLayoutAsync(ct);
            Fill(snapshot);
            await _db.SaveChangesAsync(ct);

            await _settings.SetAsync("Store.PropertyKind", snapshot.PropertyKind?.ToString() ?? string.Empty);
            _logger.LogInformation(
                "Store config applied: {Rooms} room(s), {Tables} table(s); {Wiped} old row(s) removed, backup {Backup}",
                snapshot.Rooms.Count, snapshot.Tables.Count, wiped, backupPath);
            return new BootstrapResult(true, null, backupPath, wiped);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Store config bootstrap failed");
            return new BootstrapResult(false, ex.Message, backupPath, 0);
        }
    }

    /// <summary>
    /// Removes every layout row, children first, and saves; saved deletions are detached, so the
    /// snapshot can bring back rows with the same ids. Returns the number of rows removed.
    /// </summary>
    private async Task<int> WipeLayoutAsync(CancellationToken ct)
    {
        var count = 0;
        count += Remove(_db.RoomAmenities, await _db.RoomAmenities.ToListAsync(ct));
        count += Remove(_db.RoomBedSlots, await _db.RoomBedSlots.ToListAsync(ct));
        count += Remove(_db.Rooms, await _db.Rooms.ToListAsync(ct));
        count += Remove(_db.HotelFloors, await _db.HotelFloors.ToListAsync(ct));
        count += Remove(_db.RoomTypes, await _db.RoomTypes.ToListAsync(ct));
        count += Remove(_db.BedTypes, await _db.BedTypes.ToListAsync(ct));
        count += Remove(_db.Amenities, await _db.Amenities.ToListAsync(ct));
        count += Remove(_db.Tables, await _db.Tables.ToListAsync(ct));
        count += Remove(_db.Floors, await _db.Floors.ToListAsync(ct));
        await _db.SaveChangesAsync(ct);
        return count;
    }

    private static int Remove<T>(DbSet<T> set, List<T> rows) where T : class
    {
        set.RemoveRange(rows);
        return rows.Count;
    }

    private void Fill(StoreConfigSnapshotDto snapshot)
    {
        var now = DateTime.UtcNow;
        foreach (var f in snapshot.HotelFloors)
            _db.HotelFloors.Add(new HotelFloor { Id = f.Id, Name = f.Name, SortOrder = f.SortOrder, Elevation = f.Elevation });
        foreach (var rt in snapshot.HotelCatalogs.RoomTypes)
            _db.RoomTypes.Add(new RoomType
            {
                Id = rt.Id, Name = rt.Name, Description = rt.Description, SortOrder = rt.SortOrder, IsActive = rt.IsActive,
            });
        foreach (var bt in snapshot.HotelCatalogs.BedTypes)
            _db.BedTypes.Add(new BedType { Id = bt.Id, Name = bt.Name, SleepCapacity = bt.SleepCapacity, IsActive = bt.IsActive });
        foreach (var a in snapshot.HotelCatalogs.Amenities)
            _db.Amenities.Add(new Amenity { Id = a.Id, Name = a.Name, Icon = a.Icon, SortOrder = a.SortOrder, IsActive = a.IsActive });

        foreach (var r in snapshot.Rooms)
            _db.Rooms.Add(HotelSyncHandler.NewRoom(r, now));

        foreach (var f in snapshot.Floors)
            _db.Floors.Add(new Floor { Id = f.Id, Name = f.Name, SortOrder = f.SortOrder });
        foreach (var t in snapshot.Tables)
        {
            _db.Tables.Add(new Table
            {
                Id = t.Id,
                FloorId = t.FloorId,
                Name = t.Name,
                Seats = t.Seats,
                Shape = t.Shape,
                PositionX = t.PositionX,
                PositionY = t.PositionY,
                Width = t.Width,
                Height = t.Height,
                IsActive = t.IsActive,
                UpdatedAt = now,
            });
        }
    }
}
