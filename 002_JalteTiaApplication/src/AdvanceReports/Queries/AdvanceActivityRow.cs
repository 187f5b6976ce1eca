namespace JalteTia.Application.AdvanceReports.Queries;

/// <summary>
/// One row per time bucket, with counts kept apart from amounts.
/// </summary>
public record AdvanceActivityRow(
    DateTime Bucket,
    int Opened,
    int AdvanceSalesCount,
    decimal AdvanceSalesAmount,
    int AdvanceRefundsCount,
    decimal AdvanceRefundsAmount,
    int Closed
);
