/*
 * Requires a positive order id, at least one received line, and a positive line id and quantity on
 * each line; the handler still skips non-positive quantities itself.
 */
using FluentValidation;

namespace JalteTia.Application.Inventory.Commands;

public class ReceiveGoodsValidator : AbstractValidator<ReceiveGoodsCommand>
{
    public ReceiveGoodsValidator()
    {
        RuleFor(x => x.PurchaseOrderId).GreaterThan(0);
        RuleFor(x => x.ReceivedLines).NotEmpty().WithMessage("At least one received line is required.");
        RuleForEach(x => x.ReceivedLines).ChildRules(line =>
        {
            line.RuleFor(l => l.PurchaseOrderLineId).GreaterThan(0);
            line.RuleFor(l => l.ReceivedQty).GreaterThan(0);
        });
    }
}
