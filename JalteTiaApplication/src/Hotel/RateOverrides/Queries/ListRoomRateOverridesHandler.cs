/*
 * Answers a MediatR query by reading room rate overrides from the database context, optionally
 * keeping only those whose date range covers a given day, and returning them as sorted rows.
 */
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace JalteTia.Application.Hotel.RateOverrides.Queries;

public sealed class ListRoomRateOverridesHandler : MediatR.IRequestHandler<
    ListRoomRateOverridesQuery,
    ListRoomRateOverridesResponse>
{
    private readonly IJalteTiaDbContext _db;

    public ListRoomRateOverridesHandler(IJalteTiaDbContext db) => _db = db;

    public async Task<ListRoomRateOverridesResponse> Handle(
        ListRoomRateOverridesQuery q,
        CancellationToken ct)
    {
        var query = _db.RoomRateOverrides.AsQueryable();

        if (q.ActiveOnUtc.HasValue)
        {
            // Only calendar dates are compared, so the time of day is dropped on both sides and
            // both ends are inclusive; an override ending on that date still matches.
            var d = q.ActiveOnUtc.Value.Date;
            query = query.Where(o =>
                o.StartDate.Date <= d &&
                d <= o.EndDate.Date);
        }

        // Sorts by highest priority first, then by earliest start date among equal priorities.
        var rows = await query
            .OrderByDescending(o => o.Priority)
            .ThenBy(o => o.StartDate)
            .Select(o => new RoomRateOverrideRow(
                o.Id, o.RoomTypeId, o.RoomId, o.StartDate, o.EndDate,
                o.DayOfWeekMask, o.Rate, o.Priority))
            .ToListAsync(ct);

        return new ListRoomRateOverridesResponse(rows);
    }
}
