/*
 * Adds a new bed type through a MediatR request. The handler rejects a duplicate name, stores the
 * bed type as active, saves it, and logs the creation under the command's CashierId. The validator
 * requires a Name of 1 to 128 characters and a SleepCapacity of at least one.
 */
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public record CreateBedTypeCommand(string Name, int SleepCapacity, int CashierId) : IRequest<CreateBedTypeResponse>;

public record CreateBedTypeResponse(int Id);

public sealed class CreateBedTypeHandler : IRequestHandler<CreateBedTypeCommand, CreateBedTypeResponse>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;

    public CreateBedTypeHandler(IJalteTiaDbContext db, IAuditLogger audit)
    {
        _db = db;
        _audit = audit;
    }

    public async Task<CreateBedTypeResponse> Handle(CreateBedTypeCommand c, CancellationToken ct)
    {
        // The name must match exactly as the database compares it. A duplicate throws before any
        // insert, so no row or audit entry is written.
        var exists = await _db.BedTypes.AnyAsync(b => b.Name == c.Name, ct);
        if (exists) throw new InvalidOperationException($"Bed type '{c.Name}' already exists");

        var bedType = new BedType
        {
            Name = c.Name,
            SleepCapacity = c.SleepCapacity,
            IsActive = true
        };

        _db.BedTypes.Add(bedType);
        await _db.SaveChangesAsync(ct);

        // The audit entry is written only after the save, so bedType.Id holds the stored key. A
        // failure here leaves the bed type already persisted.
        await _audit.LogAsync(c.CashierId, AuditModules.HotelBedType, AuditActions.Create,
            bedType.Id.ToString(),
            null,
            new { bedType.Name, bedType.SleepCapacity },
            null);

        return new CreateBedTypeResponse(bedType.Id);
    }
}

public class CreateBedTypeValidator : AbstractValidator<CreateBedTypeCommand>
{
    public CreateBedTypeValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(128);
        // For example, a SleepCapacity of 0 fails and 1 passes.
        RuleFor(x => x.SleepCapacity).GreaterThanOrEqualTo(1);
    }
}
