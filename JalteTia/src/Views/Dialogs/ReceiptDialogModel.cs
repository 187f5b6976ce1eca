/*
 * Immutable record grouping six receipt fields, compared by value.
 */
namespace JalteTia.Views.Dialogs;

/// <summary>
/// FiscalInvoiceId is optional and stays null unless given.
/// </summary>
public record ReceiptDialogModel(
    string Title,
    string InvoiceNumber,
    decimal TotalAmount,
    string Journal,
    string QrBase64,
    int? FiscalInvoiceId = null);
