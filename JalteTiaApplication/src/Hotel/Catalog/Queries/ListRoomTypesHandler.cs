/*
 * Answers a room-type listing request with one database query that keeps active room types, or all
 * of them when archived ones are asked for, and returns them sorted and projected to RoomTypeItem.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Application.Hotel.Catalog.Queries;

public sealed class ListRoomTypesHandler
    : IRequestHandler<ListRoomTypesQuery, IReadOnlyList<RoomTypeItem>>
{
    private readonly IJalteTiaDbContext _db;
    public ListRoomTypesHandler(IJalteTiaDbContext db) => _db = db;

    public async Task<IReadOnlyList<RoomTypeItem>> Handle(
        ListRoomTypesQuery q, CancellationToken ct)
    {
        // The filter keeps every row when IncludeArchived is true; ThenBy on Name orders room
        // types that share a SortOrder.
        return await _db.RoomTypes
            .Where(rt => q.IncludeArchived || rt.IsActive)
            .OrderBy(rt => rt.SortOrder)
            .ThenBy(rt => rt.Name)
            .Select(rt => new RoomTypeItem(
                rt.Id, rt.Name, rt.Description, rt.SortOrder, rt.IsActive))
            .ToListAsync(ct);
    }
}
