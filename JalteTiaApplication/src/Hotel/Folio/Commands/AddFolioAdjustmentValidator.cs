/*
 * Checks an add-folio-adjustment command before it is handled: ids must be positive, required text
 * must be non-empty, and the description is capped at 256 characters.
 */
using FluentValidation;

namespace JalteTia.Application.Hotel.Folio.Commands;

public class AddFolioAdjustmentValidator : AbstractValidator<AddFolioAdjustmentCommand>
{
    public AddFolioAdjustmentValidator()
    {
        RuleFor(x => x.FolioId).GreaterThan(0);
        RuleFor(x => x.Description).NotEmpty().MaximumLength(256);
        // Only zero is rejected for quantity and unit price, so negative values pass.
        RuleFor(x => x.Quantity).NotEqual(0m);
        RuleFor(x => x.UnitPrice).NotEqual(0m);
        RuleFor(x => x.TaxLabel).NotEmpty();
        RuleFor(x => x.Reason).NotEmpty();
        RuleFor(x => x.OperatorCashierId).GreaterThan(0);
        RuleFor(x => x.ManagerCashierId).GreaterThan(0);
        RuleFor(x => x.ManagerName).NotEmpty();
        RuleFor(x => x.ShiftId).GreaterThan(0);
    }
}
