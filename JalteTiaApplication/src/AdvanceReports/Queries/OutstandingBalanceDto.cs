namespace JalteTia.Application.AdvanceReports.Queries;

/// <summary>
/// One customer's unsettled advances; CustomerId and CustomerName are null for advances without a
/// customer.
/// </summary>
public record OutstandingBalanceDto
{
    public int? CustomerId { get; init; }
    public string? CustomerName { get; init; }
    public int AdvancesCount { get; init; }
    public decimal TotalBalanceDZD { get; init; }
    public decimal TotalUnsettledHTAmountDZD { get; init; }
    public DateTime EarliestAdvanceDate { get; init; }
    public int DaysOutstanding { get; init; }
}
