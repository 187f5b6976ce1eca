using JalteTia.Domain.Enums;

namespace JalteTia.Domain.ValueObjects;

/// <summary>
/// The licence state the licence service reports. LicensedTo, ExpiresAt and InvalidReason are the
/// names the views read for LicenseeName, ExpiryDate and ErrorMessage.
/// </summary>
public sealed record LicenseInfo(
    LicenseTier Tier,
    bool IsValid,
    DateTime? ExpiryDate,
    string LicenseeName,
    IReadOnlyList<string> ActiveModules,
    string? ErrorMessage = null)
{
    public string LicensedTo => LicenseeName;
    public DateTime? ExpiresAt => ExpiryDate;
    public string? InvalidReason => ErrorMessage;
}

/// <summary>
/// One tax label the fiscal device reports, e.g. ("A", "VAT 20%", 20.00).
/// </summary>
public sealed record TaxLabel(string Label, string Name, decimal Rate);
