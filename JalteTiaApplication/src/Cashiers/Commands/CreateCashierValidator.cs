/*
 * Rejects a create command unless the name is non-empty and at most 100 characters, the PIN is 4
 * to 8 characters of digits only, and the role is Admin or Basico.
 */
using FluentValidation;

namespace JalteTia.Application.Cashiers.Commands;

public class CreateCashierValidator : AbstractValidator<CreateCashierCommand>
{
    public CreateCashierValidator()
    {
        RuleFor(x => x.Name).NotEmpty().WithMessage("El nombre es requerido").MaximumLength(100);
        RuleFor(x => x.Pin).NotEmpty()
            .MinimumLength(4).WithMessage("El PIN debe tener entre 4 y 8 dígitos")
            .MaximumLength(8).WithMessage("El PIN debe tener entre 4 y 8 dígitos")
            .Matches(@"^\d+$").WithMessage("El PIN solo debe contener números");
        // Any other CashierRole value, including an out-of-range integer cast to the enum, fails
        // this rule.
        RuleFor(x => x.Role).Must(r => r == Domain.Enums.CashierRole.Admin || r == Domain.Enums.CashierRole.Basico).WithMessage("Rol inválido");
    }
}
