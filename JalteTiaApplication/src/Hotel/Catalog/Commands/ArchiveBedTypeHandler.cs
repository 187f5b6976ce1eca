/*
 * Archives a bed type by clearing its IsActive flag, and refuses with an InvalidOperationException
 * while any active room still has a bed slot of that type. The check, the save and the audit entry
 * run in that order.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public sealed class ArchiveBedTypeHandler : IRequestHandler<ArchiveBedTypeCommand, Unit>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;
    public ArchiveBedTypeHandler(IJalteTiaDbContext db, IAuditLogger audit) { _db = db; _audit = audit; }

    public async Task<Unit> Handle(ArchiveBedTypeCommand c, CancellationToken ct)
    {
        // Joining slots to their rooms lets slots in inactive rooms pass, so only active rooms
        // block archiving.
        var inUse = await _db.RoomBedSlots.Join(_db.Rooms, s => s.RoomId, r => r.Id,
            (s, r) => new { s, r }).AnyAsync(x => x.s.BedTypeId == c.Id && x.r.IsActive, ct);
        if (inUse) throw new InvalidOperationException("Έπιπλο κρεβατιού χρησιμοποιείται σε ενεργά δωμάτια.");
        var bt = await _db.BedTypes.FirstAsync(t => t.Id == c.Id, ct);
        bt.IsActive = false;
        await _db.SaveChangesAsync(ct);
        await _audit.LogAsync(c.CashierId, "WIDE", "hotel.bed-type.archived", c.Id.ToString(), null, null, null);
        return Unit.Value;
    }
}
