/*
 * Rejects a floor-layout duplication unless both floor ids are positive, distinct and present in
 * HotelFloors.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

public class DuplicateFloorLayoutValidator : AbstractValidator<DuplicateFloorLayoutCommand>
{
    public DuplicateFloorLayoutValidator(IJalteTiaDbContext db)
    {
        RuleFor(x => x.SourceFloorId).GreaterThan(0);
        RuleFor(x => x.TargetFloorId).GreaterThan(0);
        // The rule is on the whole command, so this message belongs to neither id alone.
        RuleFor(x => x).Must(x => x.SourceFloorId != x.TargetFloorId).WithMessage("Izvorna i ciljna etaža moraju biti različite.");
        // These async existence rules query the database, so the validator must be run with
        // ValidateAsync.
        RuleFor(x => x.SourceFloorId).MustAsync(async (id, ct) => await db.HotelFloors.AnyAsync(f => f.Id == id, ct)).WithMessage("Izvorna etaža ne postoji.");
        RuleFor(x => x.TargetFloorId).MustAsync(async (id, ct) => await db.HotelFloors.AnyAsync(f => f.Id == id, ct)).WithMessage("Ciljna etaža ne postoji.");
    }
}
