using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Infrastructure.Hotel;

/// <summary>
/// Nightly rate, first match wins:
/// 1. the stay's own rate override (set by a manager);
/// 2. a date-range override for this room, then one for the room's type, then one naming neither
///    (the whole property), whose dates include the night (inclusive, dates only) and whose
///    DayOfWeekMask has the night's weekday; among several of one kind, the highest Priority, then
///    the earliest StartDate, as ListRoomRateOverrides orders them;
/// 3. the room's default nightly rate (or, for an unknown room, the stay's nightly rate).
/// DayOfWeekMask has bit (1 &lt;&lt; (int)DayOfWeek) per weekday, Sunday = 1 ... Saturday = 64;
/// 0 means every day.
/// </summary>
public class RateResolver : IRateResolver
{
    private readonly IJalteTiaDbContext _dbContext;

    public RateResolver(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<decimal> ResolveRateForNightAsync(int roomId, int stayId, DateTime nightDate, CancellationToken ct = default)
    {
        var stay = await _dbContext.Stays.AsNoTracking().FirstOrDefaultAsync(s => s.Id == stayId, ct);
        if (stay?.RateOverride is decimal stayOverride)
            return stayOverride;

        var room = await _dbContext.Rooms.AsNoTracking().FirstOrDefaultAsync(r => r.Id == roomId, ct);
        var night = nightDate.Date;
        var dayBit = 1 << (int)night.DayOfWeek;

        var roomTypeId = room?.RoomTypeId;
        var candidates = await _dbContext.RoomRateOverrides.AsNoTracking()
            .Where(o => o.RoomId == roomId || (o.RoomId == null && (o.RoomTypeId == null || o.RoomTypeId == roomTypeId)))
            .ToListAsync(ct);

        var match = candidates
            .Where(o => o.StartDate.Date <= night && night <= o.EndDate.Date)
            .Where(o => o.DayOfWeekMask == 0 || (o.DayOfWeekMask & dayBit) != 0)
            .OrderByDescending(o => o.RoomId == roomId)
            .ThenByDescending(o => o.RoomTypeId != null)
            .ThenByDescending(o => o.Priority)
            .ThenBy(o => o.StartDate)
            .FirstOrDefault();
        if (match != null)
            return match.Rate;

        return room?.DefaultNightlyRate ?? stay?.NightlyRate ?? 0m;
    }
}
