/*
 * Positional record of one day's invoice count, revenue, refund total and net revenue.
 */
namespace JalteTia.Application.Reports.Queries;

public record DailySummaryDto(
    DateTime Date,
    int InvoiceCount,
    decimal Revenue,
    decimal RefundTotal,
    decimal NetRevenue
);
