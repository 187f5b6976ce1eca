/*
 * Carries one period's advance activity as separate count-and-amount pairs for advances issued,
 * consumed and cancelled, with the period identified by its start.
 */
namespace JalteTia.Application.AdvanceReports.Queries;

public record AdvanceActivityRow
{
    public DateTime PeriodStart { get; init; }
    public int IssuedCount { get; init; }
    public decimal IssuedAmount { get; init; }
    public int ConsumedCount { get; init; }
    public decimal ConsumedAmount { get; init; }
    public int CancelledCount { get; init; }
    public decimal CancelledAmount { get; init; }
}
