/*
 * Immutable pair of a payment type name and the amount paid with it.
 */
namespace JalteTia.Application.Common.Models.Receipts;

public record PdfPaymentItem(string PaymentType, decimal Amount);
