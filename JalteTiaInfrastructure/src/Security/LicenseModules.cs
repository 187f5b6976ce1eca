using JalteTia.Domain.Enums;

namespace JalteTia.Infrastructure.Security;

public static class LicenseModules
{
    public const string Hotel = "Hotel";

    // Modules enabled on a Lite license.
    private static readonly string[] LiteModules =
        ["Retail", "Shifts", "Promotions", "CustomerDisplay", "PdfReceipt", "Reporting", "Audit"];

    // Modules that Pro adds on top of Lite.
    private static readonly string[] ProOnlyModules = [
        "Restaurant", "Customers", "Advance",
        "Inventory", "Hotel"
    ];

    /// <summary>
    /// Any tier other than Pro, including values added to the enum later, gets only the Lite set.
    /// </summary>
    public static string[] ForTier(LicenseTier tier) =>
        tier == LicenseTier.Pro
            ? [.. LiteModules, .. ProOnlyModules]
            : LiteModules;
}
