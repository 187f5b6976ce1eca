namespace JalteTia.Application.AdvanceReports.Queries;

/// <summary>
/// Granularity of an advance-activity bucket: by day, by week or by month.
/// </summary>
public enum AdvanceActivityGrain
{
    /// <summary>
    /// Values are set explicitly, so keep them stable if a grain is stored or sent as a number.
    /// </summary>
    Day = 0,
    Week = 1,
    Month = 2,
}
