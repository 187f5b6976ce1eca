/*
 * Checks that an update's name is non-empty and at most 100 characters and its role is Admin or
 * Basico; it has no PIN rule.
 */
using FluentValidation;

namespace JalteTia.Application.Cashiers.Commands;

public class UpdateCashierValidator : AbstractValidator<UpdateCashierCommand>
{
    public UpdateCashierValidator()
    {
        RuleFor(x => x.Name).NotEmpty().WithMessage("El nombre es requerido").MaximumLength(100);
        RuleFor(x => x.Role).Must(r => r == Domain.Enums.CashierRole.Admin || r == Domain.Enums.CashierRole.Basico).WithMessage("Rol inválido");
    }
}
