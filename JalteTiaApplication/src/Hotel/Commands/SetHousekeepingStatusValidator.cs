/*
 * Requires a non-empty Reason on a housekeeping status command only when its target status is
 * Blocked; other targets skip the check.
 */
using JalteTia.Domain.Enums;
using FluentValidation;

namespace JalteTia.Application.Hotel.Commands;

public class SetHousekeepingStatusValidator : AbstractValidator<SetHousekeepingStatusCommand>
{
    public SetHousekeepingStatusValidator()
    {
        RuleFor(x => x.Reason).NotEmpty().WithMessage("Ticket obrazložen").When(x => x.Target == HousekeepingStatus.Blocked);
    }
}
