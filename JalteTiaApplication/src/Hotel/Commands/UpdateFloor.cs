/*
 * Overwrites a hotel floor's name, sort order and elevation with the command's values, saves, and
 * audits the change as before and after snapshots keyed by floor id.
 */
using JalteTia.Application.Common.Interfaces;
using FluentValidation;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

public sealed record UpdateFloorCommand(int FloorId, string Name, int SortOrder, int? Elevation, int CashierId) : IRequest<Unit>;

public sealed class UpdateFloorHandler : IRequestHandler<UpdateFloorCommand, Unit>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;

    public UpdateFloorHandler(IJalteTiaDbContext db, IAuditLogger audit)
    {
        _db = db;
        _audit = audit;
    }

    public async Task<Unit> Handle(UpdateFloorCommand c, CancellationToken ct)
    {
        // FirstAsync throws when no floor has this id, so an unknown FloorId fails before anything
        // is saved or audited.
        var f = await _db.HotelFloors.FirstAsync(x => x.Id == c.FloorId, ct);
        // The snapshot is taken before the assignments below, because they mutate the same tracked
        // entity.
        var oldValues = new { f.Name, f.SortOrder, f.Elevation };
        f.Name = c.Name; f.SortOrder = c.SortOrder; f.Elevation = c.Elevation;
        await _db.SaveChangesAsync(ct);
        await _audit.LogAsync(c.CashierId, "HotelFloor", "Command",
            f.Id.ToString(), oldValues, new { f.Name, f.SortOrder, f.Elevation });
        return Unit.Value;
    }
}
