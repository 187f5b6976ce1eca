namespace JalteTia.Application.AdvanceReports.Queries;

/// <summary>
/// Open collections per age bucket (0–7, 8–30, 31–90 and over 90 days): count and amount of each.
/// </summary>
public record OpenCollectionsAgingDto(
    int Count0To7,
    decimal Amount0To7,
    int Count8To30,
    decimal Amount8To30,
    int Count31To90,
    decimal Amount31To90,
    int CountOver90,
    decimal AmountOver90);
