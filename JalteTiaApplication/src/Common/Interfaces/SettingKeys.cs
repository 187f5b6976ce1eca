namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Setting keys read and written through the Settings table by name; the same strings the settings
/// sections save.
/// </summary>
public static class SettingKeys
{
    public const string PropertyKind = "Store.PropertyKind";
    public const string PropertyName = "Branding.CompanyName";

    public const string StockTrackingEnabled = "Inventory.ManagementEnabled";
    // No setting or section writes a separate auto-deduct switch: sales deduct while inventory is on.
    public const string AutoDeductStockOnSale = "Inventory.ManagementEnabled";

    public const string DeviceId = "Sync.DeviceId";
    public const string DeviceName = "Sync.DeviceName";
    public const string AssignedStoreProfileName = "Sync.StoreName";

    public const string SdcHost = "Sdc.Host";
    public const string SdcPort = "Sdc.Port";
    public const string HotelModeEnabled = "Hotel.ModeEnabled";
    public const string RestaurantModeEnabled = "Restaurant.ModeEnabled";
    public const string InventoryEnabled = "Inventory.ManagementEnabled";
    public const string BackupPath = "System.BackupPath";
    public const string BackupOnShiftClose = "Sync.AutoBackupOnShiftClose";
}

/// <summary>
/// Setting keys ApplyBootstrapMetadataHandler writes the bootstrap metadata to; the same strings the
/// settings sections use.
/// </summary>
public static class SettingsKeys
{
    public const string BusinessName = "Branding.CompanyName";
    public const string BusinessAddress = "Branding.CompanyAddress";
    public const string BusinessTin = "Branding.CompanyTin";
    public const string BusinessLogoPath = "Branding.LogoPath";

    public const string SmtpHost = "Email.SmtpHost";
    public const string SmtpPort = "Email.SmtpPort";
    public const string SmtpUsername = "Email.SmtpUsername";
    public const string SmtpPassword = "Email.SmtpPassword";
    public const string SmtpUseSsl = "Email.SmtpUseSsl";
    public const string SmtpFromAddress = "Email.FromAddress";
    public const string SmtpFromName = "Email.FromName";

    public const string DiscountPolicyAllowStacking = "BusinessRules.DiscountStacking";
    public const string DiscountPolicyCarryOverParked = "BusinessRules.ParkedCartCarryOver";
    public const string DiscountPolicyManagerThreshold = "BusinessRules.ManagerDiscountThreshold";
}
