using JalteTia.Domain.Enums;

namespace JalteTia.Application.AdvanceReports.Queries;

/// <summary>
/// One advance-related invoice, tagged with the advance that heads its chain (ChainId).
/// </summary>
public record AdvanceLedgerEntry
{
    public string? ChainId { get; init; }
    public string? InvoiceNumber { get; init; }
    public InvoiceType InvoiceType { get; init; }
    public DateTime IssueDate { get; init; }
    public decimal? TotalAmountDZD { get; init; }
    public decimal? TotalHTAmountDZD { get; init; }
    public decimal? TotalTVAmountDZD { get; init; }
    public decimal? CreditedAmountDZD { get; init; }
    public string? ReferentDocumentNumber { get; init; }
}
