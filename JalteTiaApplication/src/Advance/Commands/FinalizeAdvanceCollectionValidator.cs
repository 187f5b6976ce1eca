/*
 * Rejects a finalize command lacking an anchor invoice number, a positive cashier id, or any final
 * items.
 */
using FluentValidation;

namespace JalteTia.Application.Advance.Commands;

public class FinalizeAdvanceCollectionValidator : AbstractValidator<FinalizeAdvanceCollectionCommand>
{
    public FinalizeAdvanceCollectionValidator()
    {
        RuleFor(c => c.AnchorInvoiceNumber).NotEmpty();
        // Zero and negative ids both fail.
        RuleFor(c => c.CashierId).GreaterThan(0);
        RuleFor(c => c.FinalItems).NotEmpty();
    }
}
