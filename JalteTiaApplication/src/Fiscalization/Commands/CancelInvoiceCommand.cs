/*
 * MediatR request to cancel an invoice by its original number and cashier, with FluentValidation
 * rules that the command's fields must pass.
 */
using MediatR;
using FluentValidation;

namespace JalteTia.Application.Fiscalization.Commands;

public record CancelInvoiceCommand(
    string OriginalInvoiceNumber,
    int CashierId,
    string CashierName) : IRequest<CancelInvoiceResponse>;

public class CancelInvoiceValidator : AbstractValidator<CancelInvoiceCommand>
{
    public CancelInvoiceValidator()
    {
        RuleFor(x => x.OriginalInvoiceNumber).NotEmpty().WithMessage("Номер оригинальной фискализации обязателен");
        // Any non-positive id fails, including zero, the default for an unset int.
        RuleFor(x => x.CashierId).GreaterThan(0);
        RuleFor(x => x.CashierName).NotEmpty();
    }
}
