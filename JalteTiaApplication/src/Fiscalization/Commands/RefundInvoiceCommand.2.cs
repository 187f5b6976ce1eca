/*
 * MediatR request that refunds a fiscal invoice by its number, and the response carrying the
 * refund's number, journal, QR code, amount or an error.
 */
using MediatR;

namespace JalteTia.Application.Fiscalization.Commands;

public record RefundInvoiceCommand(
    string OriginalInvoiceNumber,
    string CashierName,
    int CashierId,
    long SdcDateTimeTicks,
    List<PaymentEntry> Payments) : IRequest<RefundInvoiceResponse>;

public record RefundInvoiceResponse(
    bool IsSuccess,
    string? InvoiceNumber,
    string? Journal,
    string? VerificationQrCode,
    decimal RefundAmount,
    string? ErrorMessage);
