/*
 * Validates an UpdateRoomCommand with range and length rules plus lookups through the injected
 * context. The lookups reject a room number that another room on the same floor already uses, and
 * any bed type, amenity or room type that is missing or inactive.
 */
using JalteTia.Application.Common.Interfaces;
using FluentValidation;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

public class UpdateRoomValidator : AbstractValidator<UpdateRoomCommand>
{
    public UpdateRoomValidator(IJalteTiaDbContext db)
    {
        RuleFor(x => x.RoomId).GreaterThan(0);
        RuleFor(x => x.Number).NotEmpty().MaximumLength(32);
        // The room being updated is left out by its id, so keeping its own number passes; the
        // floor compared is the command's FloorId.
        RuleFor(x => x.Number)
            .MustAsync(async (cmd, n, ct) => !await db.Rooms.AnyAsync(r => r.FloorId == cmd.FloorId && r.Number == n && r.Id != cmd.RoomId, ct))
            .WithMessage("That room number is already on this floor.");
        RuleFor(x => x.Capacity).GreaterThanOrEqualTo(1);
        RuleFor(x => x.BedSlots).NotEmpty();
        RuleForEach(x => x.BedSlots).ChildRules(s =>
        {
            s.RuleFor(b => b.BedTypeId).GreaterThan(0)
                .MustAsync(async (id, ct) => await db.BedTypes.AnyAsync(t => t.Id == id && t.IsActive, ct))
                .WithMessage("A bed type is no longer available.");
        });
        // An empty amenity list passes, and each listed id costs one query.
        RuleForEach(x => x.AmenityIds)
            .MustAsync(async (id, ct) => (await db.Amenities.AnyAsync(a => a.Id == id && a.IsActive, ct)))
            .WithMessage("An amenity is no longer available.");
        RuleFor(x => x.RoomTypeId)
            .MustAsync(async (id, ct) => (await db.RoomTypes.AnyAsync(t => t.Id == id && t.IsActive, ct)))
            .WithMessage("A room type is no longer available.");
        RuleFor(x => x.Width).GreaterThan(0);
        RuleFor(x => x.Height).GreaterThan(0);
        RuleFor(x => x.DefaultNightlyRate).GreaterThanOrEqualTo(0);
        RuleFor(x => x.Notes).MaximumLength(512);
    }
}
