using FluentValidation;

namespace JalteTia.Application.Inventory.Commands;

/// <summary>
/// Valida la solicitud de aplicar un inventario fisico: debe traer al menos un
/// conteo y ninguna cantidad contada puede ser negativa.
/// </summary>
public class ApplyStockTakeValidator : AbstractValidator<ApplyStockTakeCommand>
{
    public ApplyStockTakeValidator()
    {
        // An empty count list is rejected here, so the handler never sends or saves an empty stock
        // take.
        RuleFor(x => x.Items)
            .NotEmpty()
            .WithMessage("El inventario debe contener al menos un conteo.");

        RuleForEach(x => x.Items).ChildRules(item =>
        {
            // Zero is allowed, so a product can be counted down to no stock.
            item.RuleFor(i => i.CountedQty)
                .GreaterThanOrEqualTo(0)
                .WithMessage("La cantidad contada no puede ser negativa.");
        });
    }
}
