/*
 * Holds the display names of the first-time setup bootstrap steps and exposes them, in a fixed
 * sequence, as one read-only list.
 */
namespace JalteTia.Application.Setup.Bootstrap;

/// <summary>
/// Step display names for the First-Time Setup bootstrap orchestrator.
/// </summary>
public static class BootstrapStepNames
{
    public const string Activate = "Activate device";
    public const string StoreConfig = "Store config (rooms, tables, catalogs)";
    public const string BootstrapMetadata = "Branding, currency, email, business rules";
    public const string Cashiers = "Cashiers";
    public const string Customers = "Customers";
    public const string Catalog = "Categories, products, promotions";
    public const string Suppliers = "Suppliers";

    /// <summary>
    /// All returns this sequence; a new step needs both a constant and an entry here, or All omits
    /// it.
    /// </summary>
    private static readonly IReadOnlyList<string> OrderList =
    [
        Activate,
        StoreConfig,
        BootstrapMetadata,
        Cashiers,
        Customers,
        Catalog,
        Suppliers
    ];

    public static IReadOnlyList<string> All => OrderList;
}
