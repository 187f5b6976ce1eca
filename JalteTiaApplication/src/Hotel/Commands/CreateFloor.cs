/*
 * Creates a hotel floor from a MediatR command. The handler saves a new floor row, then writes an
 * audit entry keyed by the cashier and the new floor's id, and returns that id. A FluentValidation
 * validator declares rules for the name and the sort order.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using FluentValidation;
using MediatR;

namespace JalteTia.Application.Hotel.Commands;

public record CreateFloorCommand(string Name, int SortOrder, int? Elevation, int CashierId) : IRequest<CreateFloorResponse>;

public record CreateFloorResponse(int Id);

public sealed class CreateFloorHandler : IRequestHandler<CreateFloorCommand, CreateFloorResponse>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;

    public CreateFloorHandler(IJalteTiaDbContext db, IAuditLogger audit)
    {
        _db = db;
        _audit = audit;
    }

    public async Task<CreateFloorResponse> Handle(CreateFloorCommand c, CancellationToken ct)
    {
        var floor = new HotelFloor
        {
            Name = c.Name,
            SortOrder = c.SortOrder,
            Elevation = c.Elevation,
        };
        _db.HotelFloors.Add(floor);
        // Saving comes before the audit call so that floor.Id holds the stored key when it is
        // logged and returned.
        await _db.SaveChangesAsync(ct);

        await _audit.LogAsync(c.CashierId, "CreateFloor", "Floor", floor.Id.ToString(),
            newValue: new { floor.Name, floor.SortOrder, floor.Elevation });

        return new CreateFloorResponse(floor.Id);
    }
}

public class CreateFloorValidator : AbstractValidator<CreateFloorCommand>
{
    public CreateFloorValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(128);
        // Zero passes this rule. Elevation and CashierId have no rules here.
        RuleFor(x => x.SortOrder).GreaterThanOrEqualTo(0);
    }
}
