/*
 * MediatR request to close a shift with a counted cash amount, plus a FluentValidation rule for
 * that amount.
 */
using FluentValidation;
using MediatR;

namespace JalteTia.Application.Shifts.Commands;

public record CloseShiftCommand(int ShiftId, decimal CountedCash) : IRequest<CloseShiftResponse>;

public class CloseShiftValidator : AbstractValidator<CloseShiftCommand>
{
    public CloseShiftValidator()
    {
        // Zero is accepted; only negative amounts fail.
        RuleFor(v => v.CountedCash).GreaterThanOrEqualTo(0).WithMessage("El monto contado no puede ser negativo.");
    }
}
