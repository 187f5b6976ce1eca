using System.Security.Cryptography.X509Certificates;

namespace JalteTia.Application.Sync;

/// <summary>
/// Lifecycle of a store's device certificate.
/// </summary>
public interface ISyncCertificateService
{
    /// <summary>
    /// Creates the certificate on first use, then returns its fingerprint.
    /// </summary>
    string GetOrCreateFingerprint();

    byte[] ExportPublicPem();

    byte[] ExportPfx();

    /// <summary>
    /// Certificate the HTTP transport presents to the Host.
    /// </summary>
    X509Certificate2 LoadForTransport();
}
