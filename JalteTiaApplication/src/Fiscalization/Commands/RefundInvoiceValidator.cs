/*
 * Declares FluentValidation rules for a refund command: it must cite an original invoice number,
 * carry at least one payment, and name a cashier by name and positive id.
 */
using FluentValidation;

namespace JalteTia.Application.Fiscalization.Commands;

public class RefundInvoiceValidator : AbstractValidator<RefundInvoiceCommand>
{
    public RefundInvoiceValidator()
    {
        RuleFor(x => x.OriginalInvoiceNumber)
            .NotEmpty().WithMessage("Numri i faturës origjinale është i detyrueshëm për referencë.");

        RuleFor(x => x.Payments)
            .NotEmpty().WithMessage("Rimbursimet duhet të kenë të paktën një metodë pagese.");

        // Zero or negative ids fail, so an unset default of 0 is rejected.
        RuleFor(x => x.CashierId)
            .GreaterThan(0).WithMessage("Kasieri është i detyrueshëm.");

        RuleFor(x => x.CashierName)
            .NotEmpty().WithMessage("Emri i kasierit është i detyrueshëm.");
    }
}
