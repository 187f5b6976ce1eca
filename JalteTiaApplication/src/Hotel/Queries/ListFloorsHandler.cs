/*
 * Answers the floor-list query with one summary per hotel floor, ordered by sort order, giving
 * counts of active rooms for each housekeeping status value 0 to 3 and the floor's total of active
 * rooms.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Queries;

public sealed class ListFloorsHandler
    : IRequestHandler<ListFloorsQuery, IReadOnlyList<FloorSummary>>
{
    private readonly IJalteTiaDbContext db;
    public ListFloorsHandler(IJalteTiaDbContext db) { this.db = db; }

    public async Task<IReadOnlyList<FloorSummary>> Handle(ListFloorsQuery q, CancellationToken ct)
    {
        // Inactive rooms are left out of every count, so the four status counts sum to the total
        // only when every active room has status 0 to 3.
        return await db.HotelFloors
            .OrderBy(f => f.SortOrder)
            .Select(f => new FloorSummary(
                f.Id, f.Name, f.SortOrder, f.Elevation,
                f.Rooms.Count(r => r.IsActive && (int)r.HousekeepingStatus == 0),
                f.Rooms.Count(r => r.IsActive && (int)r.HousekeepingStatus == 1),
                f.Rooms.Count(r => r.IsActive && (int)r.HousekeepingStatus == 2),
                f.Rooms.Count(r => r.IsActive && (int)r.HousekeepingStatus == 3),
                f.Rooms.Count(r => r.IsActive)))
            .ToListAsync(ct);
    }
}
