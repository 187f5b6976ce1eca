/*
 * Archives a room by clearing its IsActive flag and stamping UpdatedAt, saves that change, then
 * writes an audit entry naming the cashier with the flag's old and new values.
 */
using MediatR;
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

public record ArchiveRoomCommand(int RoomId, int CashierId) : IRequest<Unit>;

public sealed class ArchiveRoomHandler : IRequestHandler<ArchiveRoomCommand, Unit>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;

    public ArchiveRoomHandler(IJalteTiaDbContext db, IAuditLogger audit)
        => (_db, _audit) = (db, audit);

    public async Task<Unit> Handle(ArchiveRoomCommand c, CancellationToken ct)
    {
        // FirstAsync throws when no room has this id, so nothing is then saved or logged.
        var room = await _db.Rooms.FirstAsync(r => r.Id == c.RoomId, ct);

        // Read before the change so the audit entry shows the earlier state, which may already be
        // false.
        var oldActive = room.IsActive;
        room.IsActive = false;
        room.UpdatedAt = DateTime.UtcNow;
        await _db.SaveChangesAsync(ct);

        // Runs only after the save completes.
        await _audit.LogAsync(
            cashierId: c.CashierId,
            eventType: AuditAction.RoomArchived,
            entityType: AuditEntity.Room,
            entityId: c.RoomId.ToString(),
            oldValue: new { IsActive = oldActive },
            newValue: new { IsActive = false });

        return Unit.Value;
    }
}
