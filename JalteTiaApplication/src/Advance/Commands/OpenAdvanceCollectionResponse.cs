/*
 * Immutable result of that request: invoice id and number, journal, verification QR code and URL,
 * and total amount.
 */
namespace JalteTia.Application.Advance.Commands;

public record OpenAdvanceCollectionResponse(
    int FiscalInvoiceId,
    string InvoiceNumber,
    string Journal,
    string VerificationQRCode,
    string VerificationUrl,
    decimal TotalAmount);
