/*
 * Handles a room edit by loading the room, overwriting its editable fields from the command, and
 * replacing its bed slots and amenities wholesale. It then writes an audit entry with the field
 * values before and after. Deleting the old child rows and inserting the new ones happen in two
 * separate saves.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

public sealed class UpdateRoomHandler : IRequestHandler<UpdateRoomCommand, Unit>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;
    public UpdateRoomHandler(IJalteTiaDbContext db, IAuditLogger audit) { _db = db; _audit = audit; }

    public async Task<Unit> Handle(UpdateRoomCommand c, CancellationToken ct)
    {
        // FirstAsync throws when no room has this id, so an unknown room is neither changed nor
        // audited.
        var room = await _db.Rooms.FirstAsync(r => r.Id == c.RoomId, ct);
        // The snapshot is taken before assignment so the audit shows prior values; it matches the
        // after-snapshot field for field and omits UpdatedAt.
        var old = new { room.FloorId, room.Number, room.Name, room.RoomTypeId, room.Capacity, room.SizeSqm, room.IsAccessible, room.DefaultNightlyRate, room.PositionX, room.PositionY, room.Width, room.Height, room.Shape, room.Notes };

        room.FloorId = c.FloorId; room.Number = c.Number; room.Name = c.Name; room.RoomTypeId = c.RoomTypeId;
        room.Capacity = c.Capacity; room.SizeSqm = c.SizeSqm; room.IsAccessible = c.IsAccessible; room.DefaultNightlyRate = c.DefaultNightlyRate;
        room.PositionX = c.PositionX; room.PositionY = c.PositionY; room.Width = c.Width; room.Height = c.Height; room.Shape = c.Shape; room.Notes = c.Notes;
        room.UpdatedAt = DateTime.UtcNow;

        // Old rows are removed, not merged, so an empty list in the command leaves the room with
        // none.
        var oldBeds = await _db.RoomBedSlots.Where(b => b.RoomId == c.RoomId).ToListAsync(ct);
        _db.RoomBedSlots.RemoveRange(oldBeds);
        var oldAm = await _db.RoomAmenities.Where(a => a.RoomId == c.RoomId).ToListAsync(ct);
        _db.RoomAmenities.RemoveRange(oldAm);
        // This save commits the room changes and the deletions before any new child row is added.
        await _db.SaveChangesAsync(ct);

        foreach (var b in c.BedSlots) _db.RoomBedSlots.Add(new RoomBedSlot { RoomId = room.Id, BedTypeId = b.BedTypeId, Count = b.Count });
        foreach (var id in c.AmenityIds) _db.RoomAmenities.Add(new RoomAmenity { RoomId = room.Id, AmenityId = id });
        await _db.SaveChangesAsync(ct);

        await _audit.LogAsync(c.CashierId, "UPDATE_ROOM", "Room", room.Id.ToString(), old, new { room.FloorId, room.Number, room.Name, room.RoomTypeId, room.Capacity, room.SizeSqm, room.IsAccessible, room.DefaultNightlyRate, room.PositionX, room.PositionY, room.Width, room.Height, room.Shape, room.Notes }, null);

        return Unit.Value;
    }
}
