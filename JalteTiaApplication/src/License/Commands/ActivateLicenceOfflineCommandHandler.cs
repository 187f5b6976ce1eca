/*
 * Activates a license from a certificate file the caller supplies, without any network call. The
 * certificate is loaded with the helper's password and key storage flags, and its signature is
 * checked against the local CA certificate. Its embedded hardware ID must then equal this
 * machine's. Only then is the file copied to the license path and the license service reloaded.
 * Failures, exceptions included, are logged and returned as false.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography.X509Certificates;
using JalteTia.Application.Common.Helpers;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;

namespace JalteTia.Application.License.Commands;

/// <summary>
/// Handler for ActivateLicenceOfflineCommand.
/// Implements secure activation with certificate signature validation.
/// </summary>
public class ActivateLicenceOfflineCommandHandler : IRequestHandler<ActivateLicenceOfflineCommand, bool>
{
    private readonly ILogger<ActivateLicenceOfflineCommandHandler> _logger;
    private readonly ILicenseService _licenseService;

    public ActivateLicenceOfflineCommandHandler(
        ILogger<ActivateLicenceOfflineCommandHandler> logger,
        ILicenseService licenseService)
    {
        _logger = logger;
        _licenseService = licenseService;
    }

    /// <summary>
    /// The source file and the CA file are both confirmed to exist before anything is loaded, so a
    /// missing file is logged by path instead of surfacing as a load exception.
    /// </summary>
    public async Task<bool> Handle(ActivateLicenceOfflineCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Validate certificate file exists
            if (!System.IO.File.Exists(request.CertificatePath))
            {
                _logger.LogError("Certificate file not found: {Path}", request.CertificatePath);
                return false;
            }

            // Get current hardware ID
            var hardwareId = LicenseHelper.GetHardwareId();

            // Load CA certificate for security validation
            var caPath = LicenseHelper.GetCaPath();
            if (!System.IO.File.Exists(caPath))
            {
                _logger.LogError("CA certificate not found at {CaPath}.", caPath);
                return false;
            }
            using var caCert = X509CertificateLoader.LoadCertificateFromFile(caPath);

            // Load certificate with password
            var password = LicenseHelper.GetPassword();
            // A wrong password or a file that is not valid PKCS#12 makes this constructor throw,
            // which is handled by the catch block.
            var certWrapper = new LicenseCertificate(
                request.CertificatePath,
                password,
                LicenseHelper.GetKeyStorageFlags()
            );

            // Validate certificate signature
            if (!LicenseHelper.ValidateCertificateBySignature(certWrapper, caCert))
            {
                _logger.LogError("Certificate signature validation failed. Possible fake certificate.");
                return false;
            }

            // Verify hardware ID embedded in certificate
            var certHardwareId = certWrapper.ExtractHardwareId();
            // The comparison is ordinal and case-sensitive, matching the check used for online
            // activation.
            if (certHardwareId != hardwareId)
            {
                _logger.LogError(
                    "Hardware ID mismatch. Got: {Got}, Expected: {Expected}",
                    certHardwareId,
                    hardwareId);
                return false;
            }

            // Copy certificate to license location
            var licensePath = LicenseHelper.GetLicensePath();
            var directory = Path.GetDirectoryName(licensePath);
            // A null directory means the license path is at a root, so no folder needs creating.
            if (directory != null)
            {
                Directory.CreateDirectory(directory);
            }

            // The caller's original file is copied over any existing license, so the stored file
            // is exactly the one that was validated.
            System.IO.File.Copy(request.CertificatePath, licensePath, overwrite: true);

            // Reload license information in service
            await _licenseService.ReloadAsync();

            _logger.LogInformation("License activated offline and verified successfully.");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during offline license activation.");
            return false;
        }
    }
}
