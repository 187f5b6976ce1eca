/*
 * Immutable bundle of seller details, invoice identifiers, line items, totals, payments and
 * verification data, holding every value a PDF invoice is rendered from.
 */
namespace JalteTia.Application.Common.Models.Receipts;

/// <summary>
/// Items and Payments are mutable lists, so record equality compares list references, not their
/// contents.
/// </summary>
public record PdfInvoiceData(
    string CompanyName,
    string CompanyAddress,
    string CompanyTin,
    string InvoiceNumber,
    string InvoiceCounter,
    DateTime InvoiceDate,
    string CashierName,
    string BuyerId,
    List<PdfLineItem> Items,
    decimal Subtotal,
    decimal DiscountTotal,
    decimal Total,
    List<PdfPaymentItem> Payments,
    decimal ChangeAmount,
    string Journal,
    string QRCodeBase64,
    string VerificationUrl);
