using JalteTia.Domain.Enums;

namespace JalteTia.Application.Fiscalization.Queries;

/// <summary>
/// One recent fiscal invoice, newest first.
/// </summary>
public record RecentInvoiceDto(
    int Id,
    string? InvoiceNumber,
    TransactionType TransactionType,
    string PaymentSummary,
    decimal TotalAmount,
    decimal? VatAmount,
    InvoiceStatus Status,
    string? BuyerName,
    string? BuyerId,
    DateTime CreatedAt);
