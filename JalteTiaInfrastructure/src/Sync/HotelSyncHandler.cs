/*
 * Keeps local hotel mirror tables (floors, rooms with their bed-slot and amenity rows, rate
 * overrides, and the room-type, bed-type and amenity catalog) in step with a sync API, driven by
 * hub push events. Each push handler starts its work without awaiting it and drops pushes whose
 * origin device equals the local Sync.DeviceId. Every pull method takes one shared semaphore,
 * reads the API URL and a watermark from settings, fetches data, upserts rows by server id in a
 * fresh DI scope, saves, and only then stores the server's timestamp as the new watermark. Pull
 * failures are logged as warnings and swallowed, so the old watermark stays in place.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Central handler for hotel sync. Subscribes once to the
/// <see cref="ISyncHubClient"/> and routes floor, room, catalog and
/// rate-override pushes to the matching delta pulls, upserting the results
/// into the local mirror tables. Also handles the <c>PropertyKindChanged</c>
/// push by storing the new property kind in the settings.
///
/// Floors and rooms keep separate watermarks and delta calls. A push for a
/// hotel floor triggers a floors-only pull via <see cref="PullFloorsAsync"/>;
/// a push for a room triggers <see cref="PullRoomsAndFloorsAsync"/>, which
/// pulls floors first so every room's floor mirror row exists when the
/// room upsert runs.
///
/// The RoomBedSlots/RoomAmenities child rows are reconciled per room:
/// when a room's upsert lands, its existing child rows are removed before
/// inserting the incoming set.
/// </summary>
public class HotelSyncHandler
{
    /// <summary>
    /// Used to open a short-lived DI scope for each settings access and each pull, so every
    /// DbContext and settings service lives for one operation only.
    /// </summary>
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ISyncApiClient _apiClient;
    private readonly ISyncHubClient _hubClient;
    private readonly ILogger<HotelSyncHandler> _logger;

    /// <summary>
    /// Set on the first Subscribe call; without it a second call would attach every handler again
    /// and each push would start its pull twice.
    /// </summary>
    private bool _subscribed;
    /// <summary>
    /// Single-slot semaphore taken by all four pull methods, so pulls run one at a time even when
    /// several pushes arrive together; ApplyPropertyKindAsync does not take it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public HotelSyncHandler(
        IServiceScopeFactory scopeFactory,
        ISyncApiClient apiClient,
        ISyncHubClient hubClient,
        ILogger<HotelSyncHandler> logger)
    {
        _scopeFactory = scopeFactory;
        _apiClient = apiClient;
        _hubClient = hubClient;
        _logger = logger;
    }

    /// <summary>
    /// Hooks all hub events once per instance. Safe to call repeatedly;
    /// later calls no-op.
    /// </summary>
    public void Subscribe()
    {
        if (_subscribed)
            return;
        _subscribed = true;

        // Each handler starts async work and discards the task, so the hub's event invocation does
        // not wait for a pull to finish.
        _hubClient.RoomChanged += OnRoomChanged;
        _hubClient.HotelCatalogChanged += OnHotelCatalogChanged;
        _hubClient.PropertyKindChanged += OnPropertyKindChanged;
        _hubClient.FloorChanged += OnFloorChanged;
        // Rate-override pushes carry no origin device, so they go straight to the pull without the
        // self-origin check.
        _hubClient.RoomRateOverridesChanged += () => _ = PullRoomRateOverridesAsync();
    }

    /// <summary>
    /// storeId and roomId are not used; any room push leads to a full rooms-and-floors delta pull
    /// rather than a fetch of one room.
    /// </summary>
    private void OnRoomChanged(int storeId, int? roomId, int? originDeviceId)
        => _ = HandleRoomChangedAsync(originDeviceId);

    private void OnHotelCatalogChanged(int? storeId, int? originDeviceId)
        => _ = HandleCatalogChangedAsync(originDeviceId);

    private void OnFloorChanged(int storeId, int? floorId, string kind, int? originDeviceId)
    {
        // Only floor pushes of kind "Hotel" lead to a pull; every other kind is ignored by this
        // handler.
        if (kind != "Hotel")
            return;
        _ = HandleFloorChangedAsync(originDeviceId);
    }

    /// <summary>
    /// The kind may be null; ApplyPropertyKindAsync then stores an empty string.
    /// </summary>
    private void OnPropertyKindChanged(Domain.Enums.PropertyKind? kind)
        => _ = ApplyPropertyKindAsync(kind);

    /// <summary>
    /// Skips pushes this device caused itself. Example: with Sync.DeviceId 7, a push with
    /// originDeviceId 7 is dropped, while 8 or null leads to a pull; because null never matches,
    /// pushes without an origin are always pulled. The catalog and floor handlers below apply the
    /// same check.
    /// </summary>
    private async Task HandleRoomChangedAsync(int? originDeviceId)
    {
        var localId = await GetLocalDeviceIdAsync();
        if (originDeviceId.HasValue && originDeviceId.Value == localId)
            return;

        await PullRoomsAndFloorsAsync();
    }

    private async Task HandleCatalogChangedAsync(int? originDeviceId)
    {
        var localId = await GetLocalDeviceIdAsync();
        if (originDeviceId.HasValue && originDeviceId.Value == localId)
            return;

        await PullCatalogsAsync();
    }

    private async Task HandleFloorChangedAsync(int? originDeviceId)
    {
        var localId = await GetLocalDeviceIdAsync();
        if (originDeviceId.HasValue && originDeviceId.Value == localId)
            return;

        await PullFloorsAsync();
    }

    /// <summary>
    /// Returns 0 when Sync.DeviceId is missing or not an integer, so in that case only pushes whose
    /// origin is exactly 0 are treated as local.
    /// </summary>
    private async Task<int> GetLocalDeviceIdAsync()
    {
        using var scope = _scopeFactory.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var raw = await settings.GetAsync("Sync.DeviceId");
        return int.TryParse(raw, out var id) ? id : 0;
    }

    /// <summary>
    /// Floors-only delta pull. No-op if no sync API URL is configured.
    /// Idempotent — safe to call repeatedly.
    /// </summary>
    public async Task PullFloorsAsync(CancellationToken ct = default)
    {
        // The wait sits outside the try, so a cancelled wait, which throws before the gate is
        // taken, never reaches the finally that releases it.
        await _gate.WaitAsync(ct);
        try
        {
            // A missing watermark becomes DateTime.MinValue in the call below, which asks the API
            // for every floor.
            var (apiUrl, since) = await ReadAsync("Hotel.FloorsLastSync", ct);
            // Returning inside the try still runs the finally, so the gate is released when no URL
            // is configured.
            if (string.IsNullOrWhiteSpace(apiUrl))
                return;

            var env = await _apiClient.GetFloorsDeltaAsync(apiUrl, since ?? DateTime.MinValue, ct);

            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

            foreach (var f in env.Items)
            {
                // One lookup per floor; new rows take the server's id, so later pushes for the
                // same floor update this row instead of adding another.
                var existingFloor = await db.HotelFloors.FirstOrDefaultAsync(x => x.Id == f.Id, ct);
                if (existingFloor == null)
                {
                    db.HotelFloors.Add(new Domain.Entities.HotelFloor
                    {
                        Id = f.Id, Name = f.Name, SortOrder = f.SortOrder, Elevation = f.Elevation,
                    });
                }
                else
                {
                    existingFloor.Name = f.Name;
                    existingFloor.SortOrder = f.SortOrder;
                    existingFloor.Elevation = f.Elevation;
                }
            }

            // Saving comes before the watermark move; if the save throws, the watermark is
            // unchanged and the next pull asks for the same range again.
            await db.SaveChangesAsync(ct);
            // The watermark is the envelope's ServerNow, so the next request is measured on the
            // server's clock rather than this device's.
            await WriteWatermarkAsync("Hotel.FloorsLastSync", env.ServerNow, ct);
            _logger.LogInformation("Hotel floors-only pull: {Count} floor(s)", env.Items.Count);
        }
        catch (Exception ex)
        {
            // Every exception, including a cancellation after the gate was taken, is logged and
            // swallowed; callers always get a completed task.
            _logger.LogWarning(ex, "Hotel floors pull failed");
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Rooms (and their child rows) + floors, so newly-added floor rows
    /// land in the mirror alongside the rooms that reference them. No-op if
    /// no sync API URL is configured. Floors are always pulled first.
    /// </summary>
    public async Task PullRoomsAndFloorsAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            // Both watermarks are read before the URL check; the URL from the first read is used
            // and the second one is discarded.
            var (url, roomsSince) = await ReadAsync("Hotel.RoomsLastSync", ct);
            var (_, floorsSince) = await ReadAsync("Hotel.FloorsLastSync", ct);
            if (string.IsNullOrWhiteSpace(url))
                return;

            // Floors are fetched and upserted before rooms, so a room's FloorId can refer to a
            // floor row added in the same save.
            var floorsEnv = await _apiClient.GetFloorsDeltaAsync(url, floorsSince ?? DateTime.MinValue, ct);
            var roomsEnv = await _apiClient.GetRoomsDeltaAsync(url, roomsSince ?? DateTime.MinValue, ct);

            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

            // Same floor upsert as in PullFloorsAsync, run in this method's own scope so floors
            // and rooms share one DbContext and one save.
            foreach (var f in floorsEnv.Items)
            {
                var existingFloor = await db.HotelFloors.FirstOrDefaultAsync(x => x.Id == f.Id, ct);
                if (existingFloor == null)
                {
                    db.HotelFloors.Add(new Domain.Entities.HotelFloor
                    {
                        Id = f.Id, Name = f.Name, SortOrder = f.SortOrder, Elevation = f.Elevation,
                    });
                }
                else
                {
                    existingFloor.Name = f.Name;
                    existingFloor.SortOrder = f.SortOrder;
                    existingFloor.Elevation = f.Elevation;
                }
            }

            foreach (var r in roomsEnv.Items)
            {
                // Include loads the room's current bed slots and amenities, so the RemoveRange
                // calls below have those child rows to delete.
                var existingRoom = await db.Rooms
                    .Include(x => x.BedSlots)
                    .Include(x => x.Amenities)
                    .FirstOrDefaultAsync(x => x.Id == r.Id, ct);

                if (existingRoom == null)
                {
                    // New rooms receive their child rows through the collections NewRoom builds;
                    // only existing rooms go through the remove-then-add path below.
                    db.Rooms.Add(NewRoom(r, roomsEnv.ServerNow));
                }
                else
                {
                    existingRoom.FloorId = r.FloorId;
                    existingRoom.Number = r.Number;
                    existingRoom.Name = r.Name;
                    existingRoom.RoomTypeId = r.RoomTypeId;
                    existingRoom.Capacity = r.Capacity;
                    existingRoom.SizeSqm = r.SizeSqm;
                    existingRoom.IsAccessible = r.IsAccessible;
                    existingRoom.DefaultNightlyRate = r.DefaultNightlyRate;
                    existingRoom.HousekeepingStatus = r.HousekeepingStatus;
                    existingRoom.IsActive = r.IsActive;
                    existingRoom.PositionX = r.PositionX;
                    existingRoom.PositionY = r.PositionY;
                    existingRoom.Width = r.Width;
                    existingRoom.Height = r.Height;
                    existingRoom.Shape = r.Shape;
                    existingRoom.Notes = r.Notes;
                    // UpdatedAt takes the envelope's server time rather than a per-room value, so
                    // every room updated in one pull shares the same stamp.
                    existingRoom.UpdatedAt = roomsEnv.ServerNow;

                    // Removing all children before adding the incoming set replaces them
                    // wholesale: a room holding one slot of bed type 1 that receives two of bed
                    // type 2 ends with only the bed-type-2 row, and an empty incoming list leaves
                    // no rows.
                    db.RoomBedSlots.RemoveRange(existingRoom.BedSlots);
                    db.RoomAmenities.RemoveRange(existingRoom.Amenities);
                    foreach (var s in r.BedSlots)
                    {
                        db.RoomBedSlots.Add(new Domain.Entities.RoomBedSlot
                        {
                            RoomId = r.Id,
                            BedTypeId = s.BedTypeId,
                            Count = s.Count,
                        });
                    }
                    foreach (var a in r.AmenityIds)
                    {
                        db.RoomAmenities.Add(new Domain.Entities.RoomAmenity
                        {
                            RoomId = r.Id,
                            AmenityId = a,
                        });
                    }
                }
            }

            // One save commits floors, rooms and child rows together, so a failure writes none of
            // them.
            await db.SaveChangesAsync(ct);
            // Both watermarks move only after that save, each from its own envelope's ServerNow
            // because the two deltas were fetched in separate calls.
            await WriteWatermarkAsync("Hotel.RoomsLastSync", roomsEnv.ServerNow, ct);
            await WriteWatermarkAsync("Hotel.FloorsLastSync", floorsEnv.ServerNow, ct);
            _logger.LogInformation("Hotel delta pulled: {Floors} floor(s), {Rooms} room(s)",
                floorsEnv.Items.Count, roomsEnv.Items.Count);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Hotel rooms/floors pull failed");
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// A new mirror row for a room from the back office, with its bed slots and amenity links;
    /// <paramref name="at"/> stamps CreatedAt and UpdatedAt. StoreConfigBootstrapper fills the
    /// layout with it too.
    /// </summary>
    internal static Domain.Entities.Room NewRoom(RoomSyncDto r, DateTime at) => new()
    {
        Id = r.Id,
        FloorId = r.FloorId,
        Number = r.Number,
        Name = r.Name,
        RoomTypeId = r.RoomTypeId,
        Capacity = r.Capacity,
        SizeSqm = r.SizeSqm,
        IsAccessible = r.IsAccessible,
        DefaultNightlyRate = r.DefaultNightlyRate,
        HousekeepingStatus = r.HousekeepingStatus,
        IsActive = r.IsActive,
        PositionX = r.PositionX,
        PositionY = r.PositionY,
        Width = r.Width,
        Height = r.Height,
        Shape = r.Shape,
        Notes = r.Notes,
        CreatedAt = at,
        UpdatedAt = at,
        BedSlots = r.BedSlots.Select(s => new Domain.Entities.RoomBedSlot
        {
            RoomId = r.Id,
            BedTypeId = s.BedTypeId,
            Count = s.Count,
        }).ToList(),
        Amenities = r.AmenityIds.Select(a => new Domain.Entities.RoomAmenity
        {
            RoomId = r.Id,
            AmenityId = a,
        }).ToList(),
    };

    /// <summary>
    /// Rate-overrides delta pull. No-op if no sync API URL is configured.
    /// Idempotent — safe to call repeatedly.
    /// </summary>
    public async Task PullRoomRateOverridesAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            var (apiUrl, since) = await ReadAsync("Hotel.RoomRateOverridesLastSync", ct);
            if (string.IsNullOrWhiteSpace(apiUrl))
                return;

            // Unlike the floor and room pulls, the nullable watermark is passed through unchanged,
            // leaving the API client to handle a missing value.
            var delta = await _apiClient.GetRoomRateOverridesDeltaAsync(apiUrl, since, ct);

            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

            foreach (var dto in delta.Items)
            {
                // Overrides are matched by RequestId, so resending the same request updates one
                // mirror row instead of adding another.
                var existing = await db.RoomRateOverrides.FirstOrDefaultAsync(o => o.RequestId == dto.RequestId, ct);
                if (existing == null)
                {
                    // CreatedAt records when this device first mirrored the override, while
                    // UpdatedAt carries the server's value from the DTO.
                    db.RoomRateOverrides.Add(new Domain.Entities.RoomRateOverride
                    {
                        RequestId = dto.RequestId,
                        RoomTypeId = dto.RoomTypeId,
                        RoomId = dto.RoomId,
                        StartDate = dto.StartDate,
                        EndDate = dto.EndDate,
                        DayOfWeekMask = dto.DayOfWeekMask,
                        Rate = dto.Rate,
                        Priority = dto.Priority,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = dto.UpdatedAt,
                    });
                }
                else
                {
                    existing.RoomTypeId = dto.RoomTypeId;
                    existing.RoomId = dto.RoomId;
                    existing.StartDate = dto.StartDate;
                    existing.EndDate = dto.EndDate;
                    existing.DayOfWeekMask = dto.DayOfWeekMask;
                    existing.Rate = dto.Rate;
                    existing.Priority = dto.Priority;
                    existing.UpdatedAt = dto.UpdatedAt;
                }
            }

            // Deletions run after the upserts and go into the same save; a RequestId with no
            // mirror row is skipped.
            foreach (var requestId in delta.DeletedRequestIds)
            {
                var existing = await db.RoomRateOverrides.FirstOrDefaultAsync(o => o.RequestId == requestId, ct);
                if (existing != null)
                    db.RoomRateOverrides.Remove(existing);
            }

            await db.SaveChangesAsync(ct);
            // This delta reports its time as ServerTimestampUtc, which becomes the watermark here.
            await WriteWatermarkAsync("Hotel.RoomRateOverridesLastSync", delta.ServerTimestampUtc, ct);
            _logger.LogInformation(
                "Hotel rate overrides pulled: {Count} item(s), {Deleted} deletion(s)",
                delta.Items.Count,
                delta.DeletedRequestIds.Count);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Hotel rate overrides pull failed");
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Full catalog pull (RoomType + BedType + Amenity bundled together).
    /// No-op if no sync API URL is configured. Applied via per-kind upsert.
    /// </summary>
    public async Task PullCatalogsAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            // The watermark part of the read is discarded and the catalog call takes no since
            // value, so each pull fetches the whole snapshot.
            var (apiUrl, _) = await ReadAsync("Hotel.CatalogsLastSync", ct);
            if (string.IsNullOrWhiteSpace(apiUrl))
                return;

            var catalogsEnv = await _apiClient.GetHotelCatalogsAsync(apiUrl, ct);
            // Items holds three separate lists, each upserted by its own loop below.
            var snapshot = catalogsEnv.Items;

            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

            // Catalog entries are upserted but never removed here; an entry absent from the
            // snapshot keeps its mirror row, and deactivation arrives through IsActive.
            foreach (var rt in snapshot.RoomTypes)
            {
                var existing = await db.RoomTypes.FirstOrDefaultAsync(x => x.Id == rt.Id, ct);
                if (existing == null)
                {
                    db.RoomTypes.Add(new Domain.Entities.RoomType
                    {
                        Id = rt.Id, Name = rt.Name, Description = rt.Description,
                        SortOrder = rt.SortOrder, IsActive = rt.IsActive,
                    });
                }
                else
                {
                    existing.Name = rt.Name;
                    existing.Description = rt.Description;
                    existing.SortOrder = rt.SortOrder;
                    existing.IsActive = rt.IsActive;
                }
            }

            foreach (var bt in snapshot.BedTypes)
            {
                var existing = await db.BedTypes.FirstOrDefaultAsync(x => x.Id == bt.Id, ct);
                if (existing == null)
                {
                    db.BedTypes.Add(new Domain.Entities.BedType
                    {
                        Id = bt.Id, Name = bt.Name, SleepCapacity = bt.SleepCapacity, IsActive = bt.IsActive,
                    });
                }
                else
                {
                    existing.Name = bt.Name;
                    existing.SleepCapacity = bt.SleepCapacity;
                    existing.IsActive = bt.IsActive;
                }
            }

            foreach (var a in snapshot.Amenities)
            {
                var existing = await db.Amenities.FirstOrDefaultAsync(x => x.Id == a.Id, ct);
                if (existing == null)
                {
                    db.Amenities.Add(new Domain.Entities.Amenity
                    {
                        Id = a.Id, Name = a.Name, Icon = a.Icon, SortOrder = a.SortOrder, IsActive = a.IsActive,
                    });
                }
                else
                {
                    existing.Name = a.Name;
                    existing.Icon = a.Icon;
                    existing.SortOrder = a.SortOrder;
                    existing.IsActive = a.IsActive;
                }
            }

            // One save covers all three kinds; the watermark written afterwards is not used as a
            // since value by this method.
            await db.SaveChangesAsync(ct);
            await WriteWatermarkAsync("Hotel.CatalogsLastSync", catalogsEnv.ServerNow, ct);
            _logger.LogInformation(
                "Hotel catalogs pulled: {R} room type(s), {B} bed type(s), {A} amenity(ies)",
                snapshot.RoomTypes.Count, snapshot.BedTypes.Count, snapshot.Amenities.Count);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Hotel catalogs pull failed");
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Runs outside the gate, so it can overlap a pull; it writes a single setting and logs,
    /// without rethrowing, any failure.
    /// </summary>
    private async Task ApplyPropertyKindAsync(Domain.Enums.PropertyKind? kind, CancellationToken ct = default)
    {
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            // Stores the enum member name produced by ToString; a null kind becomes an empty
            // string.
            var newValue = kind?.ToString() ?? string.Empty;
            await settings.SetAsync("Store.PropertyKind", newValue);
            _logger.LogInformation("PropertyKind updated to {Kind}", kind);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "PropertyKind update failed");
        }
    }

    /// <summary>
    /// Each call opens its own scope, separate from the DbContext scope a pull uses later.
    /// </summary>
    private async Task<(string? ApiUrl, DateTime? Watermark)> ReadAsync(string watermarkKey, CancellationToken ct)
    {
        using var scope = _scopeFactory.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var apiUrl = await settings.GetAsync("Sync.ApiUrl");
        var raw = await settings.GetAsync(watermarkKey);
        // A missing, blank or unparseable watermark yields null instead of an error, which the
        // callers treat as "from the beginning".
        DateTime? since = null;
        // Invariant culture with RoundtripKind reads back the "O" text written by
        // WriteWatermarkAsync, keeping a UTC value's Kind as Utc.
        if (!string.IsNullOrWhiteSpace(raw)
            && DateTime.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture,
                                  System.Globalization.DateTimeStyles.RoundtripKind, out var parsed))
        {
            since = parsed;
        }
        return (apiUrl, since);
    }

    /// <summary>
    /// Opens its own scope, so the watermark is stored apart from the DbContext save that came
    /// before it.
    /// </summary>
    private async Task WriteWatermarkAsync(string key, DateTime timestamp, CancellationToken ct)
    {
        using var scope = _scopeFactory.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        // The round-trip "O" format keeps full precision and the Kind, so ReadAsync recovers the
        // same instant.
        await settings.SetAsync(key, timestamp.ToString("O", System.Globalization.CultureInfo.InvariantCulture));
    }
}
