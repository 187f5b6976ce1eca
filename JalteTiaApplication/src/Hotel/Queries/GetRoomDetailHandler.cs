/*
 * Loads one room by id with its floor, room type, bed slots and amenities in a single query, then
 * flattens them into a RoomDetail.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Queries
{
    public sealed class GetRoomDetailHandler : IRequestHandler<GetRoomDetailQuery, RoomDetail>
    {
        private readonly IJalteTiaDbContext _db;
        public GetRoomDetailHandler(IJalteTiaDbContext db) => _db = db;

        public async Task<RoomDetail> Handle(GetRoomDetailQuery q, CancellationToken ct)
        {
            // Each Include is needed because the mapping below reads Floor.Name, RoomType.Name,
            // BedType.Name and Amenity.Name, which this query would otherwise not load.
            var r = await _db.Rooms
                .Include(x => x.Floor)
                .Include(x => x.RoomType)
                .Include(x => x.BedSlots).ThenInclude(bs => bs.BedType)
                .Include(x => x.Amenities).ThenInclude(a => a.Amenity)
                .FirstOrDefaultAsync(x => x.Id == q.RoomId, ct);
            // An unmatched id yields null despite the non-nullable return type, so callers must
            // check for it.
            if (r is null) return null!;
            return new RoomDetail(r.Id, r.FloorId, r.Floor.Name, r.Number, r.Name, r.RoomTypeId, r.RoomType.Name,
                r.Capacity, r.SizeSqm, r.IsAccessible, r.DefaultNightlyRate, r.HousekeepingStatus, r.IsActive,
                r.PositionX, r.PositionY, r.Width, r.Height, r.Shape, r.Notes,
                r.BedSlots.Select(bs => new BedSlotLine(bs.BedTypeId, bs.BedType.Name, bs.Count)).ToList(),
                r.Amenities.Select(a => new AmenityLine(a.AmenityId, a.Amenity.Name)).ToList());
        }
    }
}
