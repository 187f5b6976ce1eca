/*
 * Same flow for room types: reject a name another room type uses, load by Id, overwrite name,
 * description and sort order, save, then audit old against new values.
 */
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public sealed class UpdateRoomTypeHandler(IJalteTiaDbContext db, IAuditLogger audit)
    : IRequestHandler<UpdateRoomTypeCommand, Unit>
{
    public async Task<Unit> Handle(UpdateRoomTypeCommand c, CancellationToken ct)
    {
        var dup = await db.RoomTypes.AnyAsync(r => r.Id != c.Id && r.Name == c.Name, ct);
        if (dup) throw new InvalidOperationException($"Görünüm \"{c.Name}\" zaten var.");
        // Throws InvalidOperationException if no room type has this Id, the same exception type as
        // the duplicate case.
        var e = await db.RoomTypes.FirstAsync(r => r.Id == c.Id, ct);
        var old = new { e.Name, e.Description, e.SortOrder };
        e.Name = c.Name; e.Description = c.Description; e.SortOrder = c.SortOrder;
        await db.SaveChangesAsync(ct);

        await audit.LogAsync(c.CashierId, "ROOMTYPE_UPDATED", "RoomType", e.Id.ToString(),
            old, new { e.Name, e.Description, e.SortOrder }, null);
        return Unit.Value;
    }
}
