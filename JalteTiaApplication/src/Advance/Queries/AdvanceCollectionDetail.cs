using JalteTia.Application.Common.Models;

namespace JalteTia.Application.Advance.Queries;

/// <summary>
/// One advance collection: the anchor invoice, the customer, the open balance
/// (AdvanceAmount), the first and last activity dates, the count of processed invoices and,
/// once the chain is closed, the closing date (ClosedAt stays null while it is open).
/// </summary>
public record AdvanceCollectionSummary(
    string AnchorInvoiceNumber,
    int? CustomerId,
    string? CustomerName,
    decimal AdvanceAmount,
    DateTime AdvanceDate,
    DateTime ClosingDate,
    int ProcessedInvoicesCount,
    DateTime? ClosedAt);

/// <summary>
/// One invoice of an advance chain, in chain order.
/// </summary>
public record AdvanceChainRow(
    int Position,
    string? InvoiceNumber,
    int OriginalInvoiceType,
    decimal TotalAmount,
    string? OperatorName,
    DateTime CreatedAt,
    DateTime? SdcDateTime);

/// <summary>
/// The advance collection window payload: summary, every chain row, and the SDC recap.
/// </summary>
public record AdvanceCollectionDetail(
    AdvanceCollectionSummary Summary,
    IReadOnlyList<AdvanceChainRow> FullChain,
    SdcAdvanceRecap SdcRecap);
