/*
 * Checks the advance refund command: it needs an anchor invoice number, a cashier id above zero,
 * and at least one item and one payment.
 */
using FluentValidation;

namespace JalteTia.Application.Advance.Commands
{
    public class AddAdvanceRefundValidator : AbstractValidator<AddAdvanceRefundCommand>
    {
        public AddAdvanceRefundValidator()
        {
            RuleFor(x => x.AnchorInvoiceNumber)
                .NotEmpty();

            // Zero fails here, so a cashier id left at its default is rejected.
            RuleFor(x => x.CashierId)
                .GreaterThan(0);

            RuleFor(x => x.Items)
                .NotEmpty();

            RuleFor(x => x.Payments)
                .NotEmpty();
        }
    }
}
