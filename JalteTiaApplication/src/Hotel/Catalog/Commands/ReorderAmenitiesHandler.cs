/*
 * Sets each listed amenity's sort order to its index in the id list, saves all changes once, then
 * audits the whole list.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public sealed class ReorderAmenitiesHandler(IJalteTiaDbContext db, IAuditLogger audit) : IRequestHandler<ReorderAmenitiesCommand, Unit>
{
    public async Task<Unit> Handle(ReorderAmenitiesCommand c, CancellationToken ct)
    {
        for (int i = 0; i < c.IdsInOrder.Count; i++)
        {
            var id = c.IdsInOrder[i];
            var e = await db.Amenities.FirstOrDefaultAsync(x => x.Id == id, ct);
            // An id with no matching amenity is skipped but still uses up a position. For example,
            // [5, 99, 7] gives amenity 5 order 0 and amenity 7 order 2.
            if (e is not null) e.SortOrder = i;
        }
        await db.SaveChangesAsync(ct);
        await audit.LogAsync(c.CashierId, "AmenitiesReordered", "amenity", "all", null, new { Order = c.IdsInOrder }, null);
        return Unit.Value;
    }
}
