/*
 * Immutable data for one line item; the barcode, tax label and discount may be null.
 */
namespace JalteTia.Application.Common.Models.Receipts;

public record PdfLineItem(
    string Name,
    string? Barcode,
    string? TaxLabel,
    decimal UnitPrice,
    decimal Quantity,
    decimal? DiscountAmount,
    decimal LineTotal);
