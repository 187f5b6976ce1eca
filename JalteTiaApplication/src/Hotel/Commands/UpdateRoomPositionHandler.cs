/*
 * Moves or resizes a room by overwriting only its position and size, saving, then auditing those
 * four values before and after; every other room field is left as it is.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

public record UpdateRoomPositionCommand(int RoomId, double X, double Y, double W, double H, int CashierId) : IRequest<Unit>;

public sealed class UpdateRoomPositionHandler : IRequestHandler<UpdateRoomPositionCommand, Unit>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;
    public UpdateRoomPositionHandler(IJalteTiaDbContext db, IAuditLogger audit) { _db = db; _audit = audit; }

    public async Task<Unit> Handle(UpdateRoomPositionCommand c, CancellationToken ct)
    {
        // Throws when the room id is unknown, before anything is saved or logged.
        var room = await _db.Rooms.FirstAsync(r => r.Id == c.RoomId, ct);
        var oldPosition = new { room.PositionX, room.PositionY, room.Width, room.Height };
        room.PositionX = c.X;
        room.PositionY = c.Y;
        room.Width = c.W;
        room.Height = c.H;
        room.UpdatedAt = DateTime.UtcNow;
        await _db.SaveChangesAsync(ct);

        // The new values are read from the command, which match what was just assigned.
        await _audit.LogAsync(c.CashierId, "UPDATE_ROOM_POSITION", "Room", c.RoomId.ToString(), oldPosition,
            new { c.X, c.Y, c.W, c.H }, null);

        return Unit.Value;
    }
}
