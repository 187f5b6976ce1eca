/*
 * Archives a room type by clearing its IsActive flag unless an active room still uses it. It then
 * saves, and writes the audit entry only after the save succeeds.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public sealed class ArchiveRoomTypeHandler : IRequestHandler<ArchiveRoomTypeCommand, Unit>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;
    public ArchiveRoomTypeHandler(IJalteTiaDbContext db, IAuditLogger audit) { _db = db; _audit = audit; }

    public async Task<Unit> Handle(ArchiveRoomTypeCommand c, CancellationToken ct)
    {
        var inUse = await _db.Rooms.AnyAsync(r => r.RoomTypeId == c.Id && r.IsActive, ct);
        if (inUse) throw new InvalidOperationException("Τύπος δωματίου χρησιμοποιείται από ενεργά δωμάτια.");
        // An unknown id passes the check above because no rooms match it, and then FirstAsync
        // throws here.
        var rt = await _db.RoomTypes.FirstAsync(t => t.Id == c.Id, ct);
        rt.IsActive = false;
        await _db.SaveChangesAsync(ct);
        await _audit.LogAsync(c.CashierId, "WIDE", "hotel.room-type.archived", c.Id.ToString(), null, null, null);
        return Unit.Value;
    }
}
