/*
 * Updates an amenity's name, icon and sort order. The validator rejects a non-positive id, an
 * empty or over-128-character name and a negative sort order. The handler then refuses a name
 * already used by another amenity, loads the row, records its old values, writes the new ones,
 * saves, and audits the before and after values.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public sealed record UpdateAmenityCommand(
    int    CashierId,
    int    Id,
    string Name,
    string? Icon,
    int    SortOrder
) : IRequest<Unit>;

public class UpdateAmenityValidator : AbstractValidator<UpdateAmenityCommand>
{
    public UpdateAmenityValidator()
    {
        RuleFor(x => x.Id).GreaterThan(0);
        RuleFor(x => x.Name).NotEmpty().MaximumLength(128);
        RuleFor(x => x.SortOrder).GreaterThanOrEqualTo(0);
    }
}

public sealed class UpdateAmenityHandler : IRequestHandler<UpdateAmenityCommand, Unit>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger       _audit;

    public UpdateAmenityHandler(IJalteTiaDbContext db, IAuditLogger audit)
    {
        _db    = db;
        _audit = audit;
    }

    public async Task<Unit> Handle(UpdateAmenityCommand c, CancellationToken ct)
    {
        // The row being edited is left out of the check, so keeping the same name passes; the
        // check runs before loading, so a clash throws before anything is changed.
        var dup = await _db.Amenities.AnyAsync(
            x => x.Id != c.Id && x.Name == c.Name, ct);
        if (dup)
            throw new InvalidOperationException($"An amenity named '{c.Name}' already exists.");

        // FirstAsync throws when no amenity has this id, so a missing row also fails before any
        // write.
        var entity = await _db.Amenities.FirstAsync(x => x.Id == c.Id, ct);
        // Captured before the assignments below, since afterwards the entity holds only the new
        // values needed for the audit's after snapshot.
        var before = new { entity.Name, entity.Icon, entity.SortOrder };

        entity.Name      = c.Name;
        entity.Icon      = c.Icon;
        entity.SortOrder = c.SortOrder;
        await _db.SaveChangesAsync(ct);

        await _audit.LogAsync(
            c.CashierId, "Amenity", "AMENITY_UPDATED", entity.Id.ToString(),
            before,
            new { entity.Name, entity.Icon, entity.SortOrder },
            null);

        return Unit.Value;
    }
}
