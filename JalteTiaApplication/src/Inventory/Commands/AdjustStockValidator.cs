/*
 * Validates AdjustStockCommand: a positive product id, a nonzero quantity of either sign, and a
 * non-empty reason of at most 500 characters.
 */
using FluentValidation;

namespace JalteTia.Application.Inventory.Commands;

public class AdjustStockValidator : AbstractValidator<AdjustStockCommand>
{
    public AdjustStockValidator()
    {
        RuleFor(x => x.ProductId).GreaterThan(0);
        RuleFor(x => x.Quantity).NotEqual(0).WithMessage("La cantidad del ajuste debe ser diferente de cero");
        RuleFor(x => x.Reason).NotEmpty().WithMessage("Se requiere un motivo para el ajuste").MaximumLength(500);
    }
}
