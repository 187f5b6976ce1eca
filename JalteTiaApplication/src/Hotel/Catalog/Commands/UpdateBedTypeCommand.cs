/*
 * Renames a bed type and sets its sleep capacity, rejecting a name held by another bed type, then
 * audits the old and new values.
 */
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public record UpdateBedTypeCommand(int Id, string Name, int SleepCapacity, int CashierId) : IRequest<Unit>;

public sealed class UpdateBedTypeHandler(IJalteTiaDbContext db, IAuditLogger audit)
    : IRequestHandler<UpdateBedTypeCommand, Unit>
{
    public async Task<Unit> Handle(UpdateBedTypeCommand c, CancellationToken ct)
    {
        // Excluding this Id lets a row keep its own name; this check comes before the lookup, so
        // an unknown Id can still report a duplicate.
        var dup = await db.BedTypes.AnyAsync(b => b.Id != c.Id && b.Name == c.Name, ct);
        if (dup) throw new InvalidOperationException($"Görünüm \"{c.Name}\" zaten var.");
        var e = await db.BedTypes.FirstAsync(b => b.Id == c.Id, ct);
        // Snapshot taken before the assignments, as the audit's old values.
        var old = new { e.Name, e.SleepCapacity };
        e.Name = c.Name; e.SleepCapacity = c.SleepCapacity;
        await db.SaveChangesAsync(ct);

        // Runs after the save, so a logging failure leaves the change stored.
        await audit.LogAsync(c.CashierId, "BEDTYPE_UPDATED", "BedType", e.Id.ToString(),
            old, new { e.Name, e.SleepCapacity }, null);
        return Unit.Value;
    }
}

public class UpdateBedTypeValidator : AbstractValidator<UpdateBedTypeCommand>
{
    public UpdateBedTypeValidator()
    {
        RuleFor(x => x.Id).GreaterThan(0);
        RuleFor(x => x.Name).NotEmpty().MaximumLength(128);
        RuleFor(x => x.SleepCapacity).GreaterThanOrEqualTo(1);
    }
}
