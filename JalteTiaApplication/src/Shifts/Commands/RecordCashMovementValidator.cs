/*
 * Rejects cash movement requests whose amount is zero or negative, or whose reason is empty or
 * longer than 300 characters.
 */
using FluentValidation;

namespace JalteTia.Application.Shifts.Commands;

/// <summary>
/// Validates a shift cash movement request.
/// The business rule — only supervisors and managers may record movements — is
/// enforced in the handler as a role check on the approving cashier.
/// </summary>
public class RecordCashMovementValidator : AbstractValidator<RecordCashMovementCommand>
{
    public RecordCashMovementValidator()
    {
        RuleFor(x => x.Amount)
            .GreaterThan(0).WithMessage("El monto debe ser mayor a cero.");

        // NotEmpty also rejects a null reason or one made only of whitespace.
        RuleFor(x => x.Reason)
            .NotEmpty().WithMessage("El motivo es obligatorio.")
            .MaximumLength(300);
    }
}
