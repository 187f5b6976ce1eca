/*
 * Answers a room-list query by loading rooms with their floor, room type, bed slots and amenities,
 * narrowing them by whichever filters the query sets, and flattening each room into a list item.
 * The filters are composed onto one query that runs in the database, and the mapping runs in
 * memory afterwards.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Hotel.Queries;

public sealed class ListRoomsHandler : IRequestHandler<ListRoomsQuery, IReadOnlyList<RoomListItem>>
{
    private readonly IJalteTiaDbContext _db;
    public ListRoomsHandler(IJalteTiaDbContext db) { _db = db; }
    public async Task<IReadOnlyList<RoomListItem>> Handle(ListRoomsQuery q, CancellationToken ct)
    {
        var query = _db.Rooms
            .Include(r => r.Floor)
            .Include(r => r.RoomType)
            .Include(r => r.BedSlots).ThenInclude(b => b.BedType!)
            .Include(r => r.Amenities).ThenInclude(a => a.Amenity!)
            .AsQueryable();
        // Inactive rooms are left out unless the query asks for archived ones.
        if (!q.IncludeArchived) query = query.Where(r => r.IsActive);
        if (q.FloorId.HasValue) query = query.Where(r => r.FloorId == q.FloorId.Value);
        // A null or empty id list adds no filter, so it matches every room rather than none.
        if (q.RoomTypeIds is { Count: > 0 }) query = query.Where(r => q.RoomTypeIds.Contains(r.RoomTypeId));
        if (q.BedTypeIds is { Count: > 0 }) query = query.Where(r => r.BedSlots.Any(b => q.BedTypeIds.Contains(b.BedTypeId)));
        if (q.AmenityIds is { Count: > 0 })
        {
            var amenities  = q.AmenityIds;
            var amenityCnt = amenities.Count;
            // A room is kept only if it has every requested amenity. For example, ids {1, 2} need
            // a match count of 2, so a room with only amenity 1 counts 1 and is dropped.
            query = query.Where(r => r.Amenities.Count(a => amenities.Contains(a.AmenityId)) == amenityCnt);
        }
        if (q.MinCapacity.HasValue)  query = query.Where(r => r.Capacity >= q.MinCapacity.Value);
        if (q.IsAccessible.HasValue) query = query.Where(r => r.IsAccessible == q.IsAccessible.Value);
        if (q.HousekeepingStatuses is { Count: > 0 }) query = query.Where(r => q.HousekeepingStatuses.Contains(r.HousekeepingStatus));
        // An empty search string adds no filter.
        if (!string.IsNullOrEmpty(q.TextSearch))
        {
            var text = q.TextSearch;
            query = query.Where(r =>
                r.Number.Contains(text)
                || (r.Name != null && r.Name.Contains(text))
                || (r.Notes != null && r.Notes.Contains(text))
                || r.Amenities.Any(a => a.Amenity!.Name.Contains(text)));
        }
        // The query runs here. The mapping that follows joins bed type names with ", " and skips
        // amenity links whose amenity is null.
        var rooms = await query.ToListAsync(ct);
        // With no floor or no room type, its name is an empty string.
        return rooms.Select(r => new RoomListItem(
            r.Id, r.FloorId, r.Floor?.Name ?? "", r.Number, r.Name,
            r.RoomTypeId, r.RoomType?.Name ?? "",
            r.Capacity,
            string.Join(", ", r.BedSlots.Select(b => b.BedType?.Name ?? "")),
            r.Amenities.Where(a => a.Amenity != null).Select(a => a.Amenity!.Name).ToList(),
            r.HousekeepingStatus, r.IsActive, r.IsAccessible,
            r.PositionX, r.PositionY, r.Width, r.Height, r.Shape)).ToList();
    }
}
