/*
 * Activates a license online by posting the activation key and this machine's hardware ID to the
 * licensing API, which returns a PKCS#12 certificate as raw bytes. The bytes are written to the
 * license path only after the certificate's signature checks out against the local CA certificate
 * and its embedded hardware ID equals the local one. On success the license service reloads so it
 * picks up the new file. Every failure, thrown exceptions included, is logged and returned as
 * false rather than propagated.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http.Json;
using JalteTia.Application.Common.Helpers;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;

namespace JalteTia.Application.License.Commands;

/// <summary>
/// Command to activate a license automatically via API by sending an activation key.
/// </summary>
public class ActivateLicenceAutomaticallyCommand : IRequest<bool>
{
    /// <summary>
    /// The activation key to use for activation.
    /// </summary>
    public required string ActivationKey { get; set; }
}

/// <summary>
/// Handler for ActivateLicenceAutomaticallyCommand.
/// Retrieves hardware ID, sends activation request to API, and saves the license file.
/// </summary>
public class ActivateLicenceAutomaticallyCommandHandler
    : IRequestHandler<ActivateLicenceAutomaticallyCommand, bool>
{
    private readonly ILogger<ActivateLicenceAutomaticallyCommandHandler> _logger;
    private readonly ILicenseService _licenseService;
    private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;

    public ActivateLicenceAutomaticallyCommandHandler(
        ILogger<ActivateLicenceAutomaticallyCommandHandler> logger,
        ILicenseService licenseService,
        System.Net.Http.IHttpClientFactory httpClientFactory)
    {
        _logger = logger;
        _licenseService = licenseService;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Order matters: the CA file is checked before any HTTP call, and nothing is written to disk
    /// until both the signature and hardware ID checks pass, so a rejected response never replaces
    /// an existing license.
    /// </summary>
    public async Task<bool> Handle(ActivateLicenceAutomaticallyCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Get auto-detected hardware ID
            var hardwareId = LicenseHelper.GetHardwareId();

            // If the CA file is missing, no request is sent at all, because the response could not
            // be verified anyway.
            var caPath = LicenseHelper.GetCaPath();
            if (!System.IO.File.Exists(caPath))
            {
                _logger.LogError("CA certificate not found at {CaPath}.", caPath);
                return false;
            }
            using var caCert = X509CertificateLoader.LoadCertificateFromFile(caPath);

            // Send activation request to API
            using var client = _httpClientFactory.CreateClient();
            // Default System.Text.Json options keep these names as written, so the body is sent
            // with PascalCase keys ActivationKeyCode and HardwareId.
            var payload = new { ActivationKeyCode = request.ActivationKey, HardwareId = hardwareId };
            var response = await client.PostAsync(
                $"{LicenseHelper.BaseUrl}/licenses/check-status",
                new StringContent(System.Text.Json.JsonSerializer.Serialize(payload), System.Text.Encoding.UTF8, "application/json"),
                cancellationToken);

            // The body of a failed response is read as text only so it can be included in the log.
            if (!response.IsSuccessStatusCode)
            {
                var errorMessage = await response.Content.ReadAsStringAsync(cancellationToken);
                _logger.LogError(
                    "Failed to fetch license from API. Status: {Status}, Message: {Message}",
                    response.StatusCode,
                    errorMessage);
                return false;
            }

            // Read binary certificate data
            var certificateBytes = await response.Content.ReadAsByteArrayAsync(cancellationToken);

            // Validate certificate before saving
            // 1. Validate certificate signature
            var password = LicenseHelper.GetPassword();
            // A wrong password or bytes that are not valid PKCS#12 make this load throw, which
            // ends in the catch block and returns false.
            var certWrapper = new LicenseCertificate(
                X509CertificateLoader.LoadPkcs12(
                    certificateBytes,
                    password,
                    LicenseHelper.GetKeyStorageFlags()
                ));

            if (!LicenseHelper.ValidateCertificateBySignature(certWrapper, caCert))
            {
                _logger.LogError("Certificate signature validation failed. Possible fake certificate.");
                return false;
            }

            // 2. Verify hardware ID matches
            var extractedHardwareId = certWrapper.ExtractHardwareId();
            // String inequality is ordinal and case-sensitive, so IDs differing only in letter
            // case are rejected.
            if (extractedHardwareId != hardwareId)
            {
                _logger.LogError(
                    "Hardware ID mismatch. Got: {Got}, Expected: {Expected}",
                    extractedHardwareId,
                    hardwareId);
                return false;
            }

            // Save to file
            var licensePath = LicenseHelper.GetLicensePath();
            var directory = Path.GetDirectoryName(licensePath);
            // GetDirectoryName returns null for a root path, in which case there is no folder to
            // create.
            if (directory != null)
            {
                Directory.CreateDirectory(directory);
            }

            if (System.IO.File.Exists(licensePath))
            {
                System.IO.File.Delete(licensePath);
            }
            // The exact response bytes that passed validation are stored, not a re-exported copy
            // of the loaded certificate.
            await System.IO.File.WriteAllBytesAsync(licensePath, certificateBytes, cancellationToken);

            // Reload license information
            await _licenseService.ReloadAsync();

            // Reached only after the file is written and the service reload has completed.
            _logger.LogInformation("License activated automatically from API and verified.");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during automatic license activation process.");
            return false;
        }
    }
}
