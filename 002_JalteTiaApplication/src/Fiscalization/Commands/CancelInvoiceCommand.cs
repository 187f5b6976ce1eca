using MediatR;

namespace JalteTia.Application.Fiscalization.Commands;

/// <summary>
/// Identifies the invoice to cancel and records the cashier, by id and name, who cancels it.
/// </summary>
public record CancelInvoiceCommand(
    string OriginalInvoiceNumber,
    int CashierId,
    string CashierName) : IRequest<CancelInvoiceResponse>;
