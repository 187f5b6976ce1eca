/*
 * Determines the active license tier and module list from a license certificate checked against a
 * CA certificate, and caches the result so callers read it without touching disk. The constructor
 * loads once, and ReloadAsync and a successful copy in ActivateOfflineAsync replace the cache by
 * loading again. The failures it checks for yield a Lite fallback marked invalid, with only Retail
 * enabled and the reason as its error message, instead of an exception.
 */
using System.Security.Cryptography.X509Certificates;
using JalteTia.Application.Common.Helpers;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using JalteTia.Domain.ValueObjects;

namespace JalteTia.Infrastructure.Security;

public sealed class LicenseService : ILicenseService
{
    private LicenseInfo _cached;

    public LicenseService()
    {
        _cached = LoadFromCertificate();
    }

    // Test seam: lets tests inject a loader instead of reading the license files.
    internal LicenseService(Func<LicenseInfo> loader)
    {
        _cached = loader();
    }

    public LicenseInfo GetCurrentLicense() => _cached;

    public Task<LicenseInfo> ReloadAsync()
    {
        _cached = LoadFromCertificate();
        return Task.FromResult(_cached);
    }

    public Task<LicenseInfo> ActivateOfflineAsync(string licenseFilePath)
    {
        // A missing source file or a failed copy returns a fallback to the caller but leaves the
        // cached license unchanged, so the previous license stays active.
        if (!File.Exists(licenseFilePath))
            return Task.FromResult(LiteFallback("License file not found"));

        // Copy the certificate into license storage before it is loaded as the
        // active license; a failed copy is reported back to the caller.
        try
        {
            var destPath = LicenseHelper.GetLicensePath();
            var dir = Path.GetDirectoryName(destPath);
            if (dir != null) Directory.CreateDirectory(dir);
            File.Copy(licenseFilePath, destPath, overwrite: true);
        }
        catch (Exception ex)
        {
            return Task.FromResult(LiteFallback($"Could not copy license: {ex.Message}"));
        }

        // The copy only places the file. The license takes effect through the same load path used
        // at startup.
        _cached = LoadFromCertificate();
        return Task.FromResult(_cached);
    }

    private static LicenseInfo LoadFromCertificate()
    {
        var caPath = LicenseHelper.GetCaPath();
        // Checks run in order: CA present, license certificate found, signature valid against the
        // CA, and package recognized. The first check that fails decides the error message.
        if (!File.Exists(caPath)) return LiteFallback("CA certificate not found");

        var licenseCert = LicenseHelper.GetLicenseCertificate();
        if (licenseCert == null) return LiteFallback("No valid license certificate");

        try
        {
            using var caCert = X509CertificateLoader.LoadCertificateFromFile(caPath);
            if (!LicenseHelper.ValidateCertificateBySignature(licenseCert, caCert))
                return LiteFallback("License signature invalid");

            var package = licenseCert.ExtractPackage();
            if (package == null) return LiteFallback("Unrecognized license package");

            var name = licenseCert.ExtractEmail();
            // The module list depends on the tier alone, so a Pro license gets every Lite module
            // plus the Pro additions, and a Lite license gets the Lite list.
            var modules = LicenseModules.ForTier(package.Value);

            // The expiry date is taken from the certificate and passed through unchanged.
            return new LicenseInfo(package.Value, true, licenseCert.ExpiryDate, name, modules);
        }
        catch (Exception ex)
        {
            return LiteFallback($"License load failed: {ex.Message}");
        }
    }

    private static LicenseInfo LiteFallback(string reason) => new(
        Tier: LicenseTier.Lite,
        IsValid: false,
        ExpiryDate: null,
        LicenseeName: "Unlicensed",
        ActiveModules: ["Retail"],
        ErrorMessage: reason
    );
}
