/*
 * Archives an amenity by setting it inactive, and refuses when any active room still links to it
 * through the room-amenity table. The in-use check comes first, so nothing is saved on refusal,
 * and the audit entry follows only a successful save.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public sealed class ArchiveAmenityHandler : IRequestHandler<ArchiveAmenityCommand, Unit>
{
    private readonly IJalteTiaDbContext    _db;
    private readonly IAuditLogger          _audit;
    public ArchiveAmenityHandler(IJalteTiaDbContext db, IAuditLogger audit)
    { _db = db; _audit = audit; }

    public async Task<Unit> Handle(ArchiveAmenityCommand c, CancellationToken ct)
    {
        // Validar que no esté asociado a ninguna habitación activa
        var enUso = await _db.RoomAmenities
            .Join(_db.Rooms, ra => ra.RoomId, r => r.Id, (ra, r) => new { ra, r })
            .AnyAsync(x => x.ra.AmenityId == c.Id && x.r.IsActive, ct);

        // Links that point only to inactive rooms do not block archiving.
        if (enUso)
            throw new InvalidOperationException(
                "No se puede archivar: esta amenidad está asociada a habitaciones activas.");

        // FirstAsync throws when no amenity has this Id.
        var am = await _db.Amenities.FirstAsync(x => x.Id == c.Id, ct);
        am.IsActive = false;
        await _db.SaveChangesAsync(ct);

        await _audit.LogAsync(c.CashierId, "AmenityArchived", "Amenity", c.Id.ToString(), null, null, null);
        return Unit.Value;
    }
}
