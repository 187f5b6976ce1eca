using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalteTia.Application.Hotel.Stays.Queries;

/// <summary>
/// Returns active rooms that no stay holds (every stay not yet checked out holds its room).
/// </summary>
public sealed class GetAvailableRoomsHandler
    : IRequestHandler<GetAvailableRoomsQuery, IReadOnlyList<AvailableRoom>>
{
    private readonly IJalteTiaDbContext _db;
    public GetAvailableRoomsHandler(IJalteTiaDbContext db) => _db = db;

    public async Task<IReadOnlyList<AvailableRoom>> Handle(
        GetAvailableRoomsQuery q, CancellationToken ct)
    {
        // A checked-out stay frees its room. There is no date filter here, so any other stay holds
        // its room. Duplicate room ids are harmless, since they only feed the exclusion below.
        var bookedRoomIds = await _db.Stays
            .AsNoTracking()
            .Where(s => s.Status != StayStatus.CheckedOut)
            .Select(s => s.RoomId)
            .ToArrayAsync(ct);

        // An empty booked set returns every active room.
        var filtered = await _db.Rooms
            .AsNoTracking()
            .Where(r => r.IsActive && !bookedRoomIds.Contains(r.Id))
            .Select(r => new AvailableRoom(
                r.Id, r.Number, r.Name, r.RoomTypeId, r.RoomType.Name, r.Capacity, r.DefaultNightlyRate))
            .ToListAsync(ct);

        return filtered;
    }
}
