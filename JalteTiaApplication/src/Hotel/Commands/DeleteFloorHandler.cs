/*
 * Deletes a hotel floor as a MediatR command: it loads the floor, refuses if any active room still
 * points to it, removes and saves it, then writes an audit entry tied to the cashier.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR; using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

public record DeleteFloorCommand(int FloorId, int CashierId) : IRequest<Unit>;

public sealed class DeleteFloorHandler : IRequestHandler<DeleteFloorCommand, Unit>
{
    private IJalteTiaDbContext _db;
    private IAuditLogger _audit;
    public DeleteFloorHandler(IJalteTiaDbContext db, IAuditLogger audit) { _db = db; _audit = audit; }

    public async Task<Unit> Handle(DeleteFloorCommand c, CancellationToken ct)
    {
        // FirstAsync throws InvalidOperationException when no floor has this id, so a missing
        // floor fails before the room check.
        var floor = await _db.HotelFloors.FirstAsync(f => f.Id == c.FloorId, ct);
        bool hasActiveRooms = await _db.Rooms.AnyAsync(r => r.FloorId == c.FloorId && r.IsActive, ct);
        if (hasActiveRooms) throw new InvalidOperationException("Cannot delete a floor that has active rooms.");
        _db.HotelFloors.Remove(floor);
        await _db.SaveChangesAsync(ct);
        // This runs only after SaveChangesAsync succeeds, so a failed save leaves no audit entry.
        await _audit.LogAsync(c.CashierId, "DELETE_FLOOR", "HotelFloor",
            c.FloorId.ToString(), null, null, null);
        return Unit.Value;
    }
}
