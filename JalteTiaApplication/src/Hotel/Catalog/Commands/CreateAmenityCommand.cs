/*
 * Adds a new amenity through a MediatR request. The handler refuses a name that already exists,
 * stores the amenity as active, saves it, and then writes an audit entry attributed to the
 * command's CashierId. The validator requires a Name of 1 to 128 characters and a SortOrder of
 * zero or more.
 */
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public record CreateAmenityCommand(string Name, string? Icon, int SortOrder, int CashierId) : IRequest<CreateAmenityResponse>;

public record CreateAmenityResponse(int Id);

public sealed class CreateAmenityHandler : IRequestHandler<CreateAmenityCommand, CreateAmenityResponse>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;

    public CreateAmenityHandler(IJalteTiaDbContext db, IAuditLogger audit)
    {
        _db = db;
        _audit = audit;
    }

    public async Task<CreateAmenityResponse> Handle(CreateAmenityCommand c, CancellationToken ct)
    {
        // The name must match exactly as the database compares it. If a match exists, the method
        // throws before anything is added or saved.
        var exists = await _db.Amenities.AnyAsync(a => a.Name == c.Name, ct);
        if (exists) throw new InvalidOperationException($"Amenity '{c.Name}' already exists");

        var amenity = new Amenity
        {
            Name = c.Name,
            Icon = c.Icon,
            SortOrder = c.SortOrder,
            IsActive = true
        };

        _db.Amenities.Add(amenity);
        await _db.SaveChangesAsync(ct);

        // This runs after SaveChangesAsync, so amenity.Id already holds its generated key. If
        // logging fails, the amenity stays saved. Icon is not part of the logged values.
        await _audit.LogAsync(c.CashierId, AuditModules.HotelAmenity, AuditActions.Create,
            amenity.Id.ToString(),
            null,
            new { amenity.Name, amenity.SortOrder },
            null);

        return new CreateAmenityResponse(amenity.Id);
    }
}

public class CreateAmenityValidator : AbstractValidator<CreateAmenityCommand>
{
    public CreateAmenityValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(128);
        RuleFor(x => x.SortOrder).GreaterThanOrEqualTo(0);
    }
}
