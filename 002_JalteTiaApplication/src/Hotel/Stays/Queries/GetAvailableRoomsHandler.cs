using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities.Hotel;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalteTia.Application.Hotel.Stays.Queries;

/// <summary>
/// Returns rooms with no held reservation line.
/// </summary>
public sealed class GetAvailableRoomsHandler
    : IRequestHandler<GetAvailableRoomsQuery, IReadOnlyList<AvailableRoom>>
{
    private readonly IJalteTiaDbContext _db;
    public GetAvailableRoomsHandler(IJalteTiaDbContext db) => _db = db;

    public async Task<IReadOnlyList<AvailableRoom>> Handle(
        GetAvailableRoomsQuery q, CancellationToken ct)
    {
        // Only lines with a room count as holding it; a cancelled or soft-deleted line frees its
        // room. There is no date filter here, so any such line holds its room. Duplicate room ids
        // are harmless, since they only feed the exclusion below.
        var bookedRoomIds = await _db.ReservationLines
            .AsNoTracking()
            .Where(l => !l.IsDelete &&
                        l.Status != HotelReservationLineStatus.Cancelled &&
                        l.RoomId.HasValue)
            .Select(l => l.RoomId!.Value)
            .ToArrayAsync(ct);

        // An empty booked set returns every room.
        var filtered = await _db.Rooms
            .AsNoTracking()
            .Where(r => !bookedRoomIds.Contains(r.Id))
            .Select(r => new AvailableRoom(
                r.Id, r.RoomNumber, r.RoomTypeId, r.FloorId, r.BuildingId, r.ROWID))
            .ToListAsync(ct);

        return filtered;
    }
}
