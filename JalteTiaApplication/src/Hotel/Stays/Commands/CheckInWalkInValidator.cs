/*
 * Rejects walk-in check-in commands with non-positive ids, missing or overlong guest details, no
 * adults, negative children, arrival not before departure, or a negative rate override.
 */
using FluentValidation;

namespace JalteTia.Application.Hotel.Stays.Commands;

public class CheckInWalkInValidator : AbstractValidator<CheckInWalkInCommand>
{
    public CheckInWalkInValidator()
    {
        RuleFor(x => x.RoomId).GreaterThan(0);
        RuleFor(x => x.CashierId).GreaterThan(0);
        RuleFor(x => x.ShiftId).GreaterThan(0);
        RuleFor(x => x.Guest.Name).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Guest.DocumentNumber).NotEmpty().MaximumLength(64);
        RuleFor(x => x.Guest.Nationality).MaximumLength(2);
        RuleFor(x => x.AdultCount).GreaterThanOrEqualTo(1);
        RuleFor(x => x.ChildCount).GreaterThanOrEqualTo(0);
        // Equal arrival and departure times fail because LessThan is strict.
        RuleFor(x => x.ArrivalUtc)
            .LessThan(x => x.ExpectedDepartureUtc)
            .WithMessage("Arrival must be strictly before expected departure.");
        RuleFor(x => x.NightlyRateOverride)
            .GreaterThanOrEqualTo(0m).When(x => x.NightlyRateOverride is not null);
        RuleFor(x => x.Notes).MaximumLength(512);
    }
}
