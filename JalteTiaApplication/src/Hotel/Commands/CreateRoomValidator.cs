/*
 * Validates a room-creation command with plain field checks and async database lookups through the
 * injected context. The room number must be unique on its floor, and each referenced bed type,
 * amenity and room type must exist and be active.
 */
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

public class CreateRoomValidator : AbstractValidator<CreateRoomCommand>
{
    public CreateRoomValidator(IJalteTiaDbContext db)
    {
        RuleFor(x => x.Number).NotEmpty().MaximumLength(32);
        // The lambda gets the whole command so FloorId can scope the check; the same number on
        // another floor passes.
        RuleFor(x => x.Number).MustAsync(async (c, number, ct) =>
            !await db.Rooms.AnyAsync(r => r.FloorId == c.FloorId && r.Number == number, ct))
            .WithMessage("A room with this number already exists on the floor.");
        RuleFor(x => x.Capacity).GreaterThanOrEqualTo(1);
        RuleFor(x => x.BedSlots).NotEmpty();
        RuleForEach(x => x.BedSlots).ChildRules(slot =>
        {
            slot.RuleFor(s => s.BedTypeId).MustAsync(async (id, ct) =>
                await db.BedTypes.AnyAsync(t => t.Id == id && t.IsActive, ct)).WithMessage("BedType not found.");
        });
        // An empty amenity list passes, since only listed ids are checked.
        RuleForEach(x => x.AmenityIds).MustAsync(async (id, ct) =>
            await db.Amenities.AnyAsync(a => a.Id == id && a.IsActive, ct))
            .WithMessage("One or more amenities do not exist.");
        RuleFor(x => x.RoomTypeId).MustAsync(async (id, ct) =>
            await db.RoomTypes.AnyAsync(t => t.Id == id && t.IsActive, ct))
            .WithMessage("RoomType not found.");
        RuleFor(x => x.Width).GreaterThan(0);
        RuleFor(x => x.Height).GreaterThan(0);
        // A zero rate is accepted, unlike width and height.
        RuleFor(x => x.DefaultNightlyRate).GreaterThanOrEqualTo(0);
        RuleFor(x => x.Notes).MaximumLength(512);
    }
}
