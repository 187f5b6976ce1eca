/*
 * Creates an active room type from the command, rejects a name that already exists, saves the new
 * type, and then writes an audit entry with its id. The validator requires a name of at most 128
 * characters and a non-negative sort order.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public record CreateRoomTypeCommand(string Name, string? Description, int SortOrder, int CashierId) : IRequest<CreateRoomTypeResponse>;

public record CreateRoomTypeResponse(int Id);

public sealed class CreateRoomTypeHandler(IJalteTiaDbContext db, IAuditLogger audit) : IRequestHandler<CreateRoomTypeCommand, CreateRoomTypeResponse>
{
    public async Task<CreateRoomTypeResponse> Handle(CreateRoomTypeCommand c, CancellationToken ct)
    {
        var exists = await db.RoomTypes.AnyAsync(r => r.Name == c.Name, ct);
        // A duplicate name throws before the entity is added, so nothing is saved.
        if (exists) throw new InvalidOperationException($"Ya existe tipo: {c.Name}");
        var e = new RoomType { Name = c.Name, Description = c.Description, SortOrder = c.SortOrder, IsActive = true };
        db.RoomTypes.Add(e);
        // The audit call runs only after the save succeeds, so a failed save leaves no audit
        // entry.
        await db.SaveChangesAsync(ct);
        await audit.LogAsync(c.CashierId, "RoomTypeCreated", "roomtype", e.Id.ToString(), null, new { e.Name, e.SortOrder }, null);
        return new CreateRoomTypeResponse(e.Id);
    }
}

public class CreateRoomTypeValidator : AbstractValidator<CreateRoomTypeCommand>
{
    public CreateRoomTypeValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(128);
        RuleFor(x => x.SortOrder).GreaterThanOrEqualTo(0);
    }
}
