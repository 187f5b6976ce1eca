/*
 * Declares immutable positional records that carry sync data: a backup upload result, organization
 * bootstrap metadata built from nested branding, country, SMTP and rule-default values, and a
 * timestamped list of cashier entries.
 */
namespace JalteTia.Application.Sync;

public record SyncBackupUploadResponse(int Id, bool AlreadyExisted, long FileSizeBytes);

public record SyncBootstrapMetadataResponse(
    int OrganizationId,
    string OrganizationName,
    SyncBrandingDto Branding,
    SyncCountryProfileDto Country,
    SyncSmtpDto Smtp,
    SyncBusinessRuleDefaultsDto BusinessRuleDefaults);

/// <summary>
/// Record equality compares LogoBytes by array reference, so two instances whose logos hold
/// identical bytes still compare unequal.
/// </summary>
public record SyncBrandingDto(
    string CompanyName,
    string CompanyAddress,
    string CompanyTin,
    byte[] LogoBytes,
    string LogoMimeType);

public record SyncBusinessRuleDefaultsDto(
    bool DiscountStackingAllowed,
    bool ParkedCartCarryOver,
    decimal? ManagerDiscountThreshold,
    string DefaultPaymentType,
    string ReceiptDefault);

public record SyncCashierDto(int Id, string Name, string PinHash, string Role, bool IsActive, DateTime UpdatedAt);

public record SyncCashiersDeltaResponse(DateTime ServerTimestamp, List<SyncCashierDto> Items);
