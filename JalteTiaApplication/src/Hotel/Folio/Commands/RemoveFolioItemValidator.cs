/*
 * Checks a command that removes a folio item: its three IDs must be greater than zero, and the
 * reason and manager name must be filled in.
 */
using FluentValidation;

namespace JalteTia.Application.Hotel.Folio.Commands;

public class RemoveFolioItemValidator : AbstractValidator<RemoveFolioItemCommand>
{
    public RemoveFolioItemValidator()
    {
        RuleFor(x => x.FolioItemId).GreaterThan(0);
        // FluentValidation's NotEmpty also rejects null and whitespace-only text.
        RuleFor(x => x.Reason).NotEmpty();
        RuleFor(x => x.OperatorCashierId).GreaterThan(0);
        RuleFor(x => x.ManagerCashierId).GreaterThan(0);
        RuleFor(x => x.ManagerName).NotEmpty();
    }
}
