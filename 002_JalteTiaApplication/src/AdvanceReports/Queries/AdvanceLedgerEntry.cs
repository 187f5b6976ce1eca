using JalteTia.Domain.Enums;

namespace JalteTia.Application.AdvanceReports.Queries;

/// <summary>
/// One advance-related invoice; the anchor invoice number may be null.
/// </summary>
public record AdvanceLedgerEntry(
    DateTime CreatedAt,
    string InvoiceNumber,
    InvoiceType InvoiceType,
    TransactionType TransactionType,
    string? AnchorInvoiceNumber,
    decimal Amount
);
