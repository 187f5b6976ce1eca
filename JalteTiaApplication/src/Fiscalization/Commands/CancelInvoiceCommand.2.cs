/*
 * Defines a MediatR request to cancel a fiscalized invoice, returning a FiscalResultDto, and a
 * FluentValidation validator that checks its fields before handling.
 */
using MediatR;
using FluentValidation;
using JalteTia.Application.Fiscalization.DTOs;

namespace JalteTia.Application.Fiscalization.Commands;

public class CancelInvoiceCommand : IRequest<FiscalResultDto>
{
    /// <summary>
    /// Starts as null despite the non-nullable type; the validator rejects null or empty values.
    /// </summary>
    public string OriginalInvoiceNumber { get; set; } = null!;
    public int CashierId { get; set; }
    public string CashierName { get; set; } = null!;
}

public class CancelInvoiceValidator : AbstractValidator<CancelInvoiceCommand>
{
    public CancelInvoiceValidator()
    {
        RuleFor(x => x.OriginalInvoiceNumber).NotEmpty().WithMessage("Номер оригинальной фискализации обязателен");
        // Zero and negative ids fail, so the default of 0 is rejected.
        RuleFor(x => x.CashierId).GreaterThan(0);
        RuleFor(x => x.CashierName).NotEmpty();
    }
}
