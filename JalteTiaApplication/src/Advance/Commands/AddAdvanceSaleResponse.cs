/*
 * Immutable positional record grouping an invoice's identifiers, verification data and total
 * amount.
 */
namespace JalteTia.Application.Advance.Commands;

public record AddAdvanceSaleResponse(
    int FiscalInvoiceId,
    string InvoiceNumber,
    string Journal,
    string VerificationQRCode,
    string VerificationUrl,
    decimal TotalAmount);
