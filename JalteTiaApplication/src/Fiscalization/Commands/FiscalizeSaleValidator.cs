using JalteTia.Application.Common.Interfaces;
using FluentValidation;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Fiscalization.Commands;

/// <summary>
/// Cart totals and line count come from the injected ICartService, not from the command, so the
/// command only carries payments and cashier data.
/// </summary>
public class FiscalizeSaleValidator : AbstractValidator<FiscalizeSaleCommand>
{
    /// <summary>
    /// The rules capture cartService, so cart amounts are read each time validation runs, not when
    /// the validator is built. The paid total is compared against the current cart's Total.
    /// </summary>
    public FiscalizeSaleValidator(ICartService cartService)
    {
        // ── Guard: at least one payment line must be present ──────────────────
        RuleFor(x => x.Payments)
            .NotEmpty()
            .WithMessage("Sale must contain at least one payment method.");

        // ── Guard: no payment entry may have a zero or absent type ────────────
        RuleFor(x => x.Payments)
            .Must(payments => payments.All(p => Enum.IsDefined(p.PaymentType)))
            .WithMessage(
                "One or more payment types could not be resolved. " +
                "Ensure the terminal sync is complete before fiscalizing."
            );

        // ── Guard: the paid total cannot exceed the registered cart amount ────
        // unless cash is among the payments: the overpayment is then change (see the handler).
        RuleFor(x => x.Payments)
            .Must(payments => payments.Sum(p => p.Amount) <= cartService.CurrentCart.Total
                              || payments.Any(p => p.PaymentType == PaymentType.Cash))
            .WithMessage("Allocated payment amount cannot exceed the registered amount.");

        // ── Guard: valid cashier identity ─────────────────────────────────────
        RuleFor(x => x.CashierId)
            .GreaterThan(0);
        // NotEmpty rejects a null, empty or whitespace-only name.
        RuleFor(x => x.CashierName)
            .NotEmpty();

        // ── Guard: cart must have at least one line and totals must be >= 0 ──
        RuleFor(x => x)
            .Must(cmd => cartService.CurrentCart.Items.Count > 0 &&
                         cartService.CurrentCart.Subtotal >= 0 &&
                         cartService.CurrentCart.Total > 0)
            .WithMessage("Cannot fiscalize an empty or zero-value cart.");
    }
}
