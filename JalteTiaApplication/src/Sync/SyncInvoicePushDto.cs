namespace JalteTia.Application.Sync;

/// <summary>
/// One fiscal invoice for the Host; RequestId is the idempotency key.
/// </summary>
public record SyncInvoicePushDto(
    Guid RequestId,
    string InvoiceNumber,
    string? InvoiceCounter,
    DateTime SdcDateTime,
    decimal TotalAmount,
    string InvoiceType,
    string TransactionType,
    string? VerificationUrl,
    string? VerificationQRCode,
    string? BuyerId,
    string? CashierName,
    string? PaymentSummary,
    string Status,
    int? CustomerId,
    List<SyncInvoiceLineSummaryDto> Lines,
    int? OrderId,
    string? ReferentDocumentNumber);

public record SyncInvoicePushResponse(int Id);
