using MediatR;

namespace JalteTia.Application.Fiscalization.Commands;

/// <summary>
/// Command to refund a previously emitted invoice, identified by its
/// invoice number.
/// </summary>
public record RefundInvoiceCommand(
    string OriginalInvoiceNumber,
    int CashierId,
    string CashierName,
    List<PaymentEntry> Payments) : IRequest<RefundInvoiceResponse>;

public record RefundInvoiceResponse(
    bool IsSuccess,
    string? InvoiceNumber,
    string? Journal,
    string? VerificationQrCode,
    decimal RefundAmount,
    string? ErrorMessage);
