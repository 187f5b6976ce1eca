/*
 * Copies a bootstrap metadata response into local configuration in a fixed order: branding, then
 * country profile, then SMTP, then business-rule defaults. Most values are stored as strings
 * through the settings service. The logo is written to a per-organization file under the
 * application data folder, and that file's path is stored as a setting. Many blank fields are
 * skipped so existing values survive, but the SMTP optional fields and the two discount flags
 * always overwrite.
 */
using System.IO;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using MediatR;

namespace JalteTia.Application.Setup.Commands;

public record ApplyBootstrapMetadataCommand(SyncBootstrapMetadataResponse Metadata) : IRequest<Unit>;

public class ApplyBootstrapMetadataHandler : IRequestHandler<ApplyBootstrapMetadataCommand, Unit>
{
    private readonly ISettingsService _settings;
    private readonly ICountryProfileService _countryProfile;

    public ApplyBootstrapMetadataHandler(
        ISettingsService settings,
        ICountryProfileService countryProfile)
    {
        _settings = settings;
        _countryProfile = countryProfile;
    }

    public async Task<Unit> Handle(
        ApplyBootstrapMetadataCommand request, CancellationToken ct)
    {
        var meta = request.Metadata;

        // The steps run one after another. If one throws, the later steps never run, and the
        // settings already written stay in place.
        await ApplyBrandingAsync(meta.Branding, meta.OrganizationId, ct);
        await ApplyCountryAsync(meta.Country, ct);
        await ApplySmtpAsync(meta.Smtp, ct);
        await ApplyBusinessRulesAsync(meta.BusinessRuleDefaults, ct);

        return Unit.Value;
    }

    private async Task ApplyBrandingAsync(
        SyncBrandingDto branding, int orgId, CancellationToken ct)
    {
        // A null or whitespace value skips the write, so the previously stored name, address or
        // TIN is kept.
        if (!string.IsNullOrWhiteSpace(branding.CompanyName))
            await _settings.SetAsync(
                SettingsKeys.BusinessName,
                branding.CompanyName);

        if (!string.IsNullOrWhiteSpace(branding.CompanyAddress))
            await _settings.SetAsync(
                SettingsKeys.BusinessAddress,
                branding.CompanyAddress);

        if (!string.IsNullOrWhiteSpace(branding.CompanyTin))
            await _settings.SetAsync(
                SettingsKeys.BusinessTin,
                branding.CompanyTin);

        // A null or empty logo array leaves any stored logo path untouched.
        if (branding.LogoBytes is { Length: > 0 })
        {
            string ext = GetLogoExtension(branding.LogoMimeType);
            string folder = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData),
                "JalteTia", "receipt-cache");

            // The folder is created before the write so the file write doesn't fail on a fresh
            // machine. The call does nothing if the folder already exists.
            Directory.CreateDirectory(folder);

            // The name is keyed by organization id. For example, org 42 with "image/jpeg" gives
            // bootstrap-logo-42.jpg, and a later bootstrap for the same org overwrites that file.
            string filePath = Path.Combine(
                folder,
                $"bootstrap-logo-{orgId}.{ext}");

            await File.WriteAllBytesAsync(
                filePath, branding.LogoBytes, ct);

            // The path is saved only after the bytes are written, so a failed write never leaves
            // the setting pointing at a missing file.
            await _settings.SetAsync(
                SettingsKeys.BusinessLogoPath,
                filePath);
        }
    }

    /// <summary>
    /// Matching ignores case. For example, "IMAGE/JPG" yields "jpg", while null, "" or "image/gif"
    /// fall through to "png".
    /// </summary>
    private static string GetLogoExtension(string? mimeType)
    {
        string lower = mimeType?.ToLowerInvariant() ?? string.Empty;
        return lower is "image/png" or "png"
            ? "png"
            : lower is "image/jpeg" or "image/jpg" or "jpeg" or "jpg"
                ? "jpg"
                : "png";
    }

    private async Task ApplyCountryAsync(
        SyncCountryProfileDto country, CancellationToken ct)
    {
        // Both codes are required, and without them the step changes nothing.
        if (string.IsNullOrWhiteSpace(country.CountryCode)
            || string.IsNullOrWhiteSpace(country.CurrencyCode))
            return;

        // Matching is an exact, case-sensitive comparison over all profiles. If no profile
        // matches, nothing is created or saved.
        Domain.Entities.CountryProfile? matchingProfile =
            (await _countryProfile.GetAllProfilesAsync())
                .FirstOrDefault(profile =>
                    profile.CountryCode == country.CountryCode);

        if (matchingProfile is not null)
        {
            matchingProfile.CurrencyCode = country.CurrencyCode;
            // A blank symbol keeps the profile's existing symbol, while the currency code is
            // always replaced.
            if (!string.IsNullOrWhiteSpace(country.CurrencySymbol))
                matchingProfile.CurrencySymbol = country.CurrencySymbol;

            await _countryProfile.SaveProfileAsync(matchingProfile);
        }
    }

    private async Task ApplySmtpAsync(
        SyncSmtpDto smtp, CancellationToken ct)
    {
        // The host gates the whole SMTP block, so without one no SMTP setting changes.
        if (string.IsNullOrWhiteSpace(smtp.Host)) return;

        await _settings.SetAsync(
            SettingsKeys.SmtpHost, smtp.Host);

        // A missing port becomes 587, formatted with invariant culture so the stored text doesn't
        // depend on the machine locale.
        await _settings.SetAsync(
            SettingsKeys.SmtpPort,
            (smtp.Port ?? 587)
                .ToString(
                    System.Globalization.CultureInfo.InvariantCulture));

        // Unlike the branding fields, null here overwrites with an empty string rather than
        // keeping the old value.
        await _settings.SetAsync(
            SettingsKeys.SmtpUsername,
            smtp.Username ?? string.Empty);

        await _settings.SetAsync(
            SettingsKeys.SmtpPassword,
            smtp.Password ?? string.Empty);

        await _settings.SetAsync(
            SettingsKeys.SmtpUseSsl,
            smtp.UseSsl ? "true" : "false");

        await _settings.SetAsync(
            SettingsKeys.SmtpFromAddress,
            smtp.FromAddress ?? string.Empty);

        await _settings.SetAsync(
            SettingsKeys.SmtpFromName,
            smtp.FromName ?? string.Empty);
    }

    private async Task ApplyBusinessRulesAsync(
        SyncBusinessRuleDefaultsDto rules, CancellationToken ct)
    {
        // Both discount flags are always written, overwriting any local choice.
        await _settings.SetAsync(
            SettingsKeys.DiscountPolicyAllowStacking,
            rules.DiscountStackingAllowed ? "true" : "false");

        await _settings.SetAsync(
            SettingsKeys.DiscountPolicyCarryOverParked,
            rules.ParkedCartCarryOver ? "true" : "false");

        // The threshold is written only when present, so an absent value keeps the current one.
        if (rules.ManagerDiscountThreshold.HasValue)
            await _settings.SetAsync(
                SettingsKeys.DiscountPolicyManagerThreshold,
                rules.ManagerDiscountThreshold.Value
                    .ToString(
                        System.Globalization.CultureInfo.InvariantCulture));

        // These two settings use literal keys rather than the shared key constants.
        if (!string.IsNullOrWhiteSpace(rules.DefaultPaymentType))
            await _settings.SetAsync(
                "bootstrap.default_payment_type",
                rules.DefaultPaymentType);

        if (!string.IsNullOrWhiteSpace(rules.ReceiptDefault))
            await _settings.SetAsync(
                "bootstrap.receipt_default",
                rules.ReceiptDefault);
    }
}
