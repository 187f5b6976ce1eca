/*
 * Immutable record types carry category, customer, country-profile and device-profile data, and
 * each delta response pairs a server timestamp with a list of items.
 */
namespace JalteTia.Application.Sync;

public record SyncCategoryDto(
    int Id, string Name, int? ParentId,
    int SortOrder, bool IsActive, DateTime UpdatedAt);

/// <summary>
/// Record equality compares Items by list reference, not contents, so two responses holding equal
/// items in separate lists are unequal.
/// </summary>
public record SyncCategoriesDeltaResponse(
    DateTime ServerTimestamp, List<SyncCategoryDto> Items);

public record SyncCountryProfileDto(
    string CountryCode, string CurrencyCode, string CurrencySymbol);

public record SyncCustomerDto(
    int Id, string Name, string? TaxId, string? BusinessId, string CustomerType,
    string? Address, string? City, string? Email, string? Phone,
    bool IsDuplicate, int? MergedIntoId, DateTime UpdatedAt);

public record SyncCustomersDeltaResponse(
    DateTime ServerTimestamp, List<SyncCustomerDto> Items);

public record SyncDeviceProfile(
    int Id, string Name, int StoreId, string StoreName, string Status, string LicenseTier);
