/*
 * Describes one closed collection by its anchor invoice and customer, when it opened and closed,
 * and its amounts at close.
 */
namespace JalteTia.Application.AdvanceReports.Queries;

public record ClosedCollectionRow(
    string AnchorInvoiceNumber,
    int? CustomerId,
    string? CustomerName,
    DateTime OpenedAt,
    DateTime ClosedAt,
    int LifespanDays,
    decimal TotalAdvances,
    decimal FinalInvoiceAmount,
    decimal ResidualAtClose
);
