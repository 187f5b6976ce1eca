using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// The device certificate this POS presents to the back office. A self-signed RSA certificate
/// for client authentication is made on first use and kept as "sync-device.pfx" in the app data
/// folder; later runs load the same file, so the fingerprint stays the same.
/// </summary>
public sealed class SyncCertificateService : ISyncCertificateService
{
    private const string FileName = "sync-device.pfx";

    private readonly IAppDataPathProvider _appData;
    private readonly object _lock = new();
    private X509Certificate2? _certificate;

    public SyncCertificateService(IAppDataPathProvider appData)
    {
        _appData = appData;
    }

    /// <summary>SHA-256 of the certificate, as upper-case hex.</summary>
    public string GetOrCreateFingerprint() =>
        GetOrCreate().GetCertHashString(HashAlgorithmName.SHA256);

    /// <summary>The certificate alone (no private key) as PEM text in UTF-8.</summary>
    public byte[] ExportPublicPem() =>
        Encoding.UTF8.GetBytes(GetOrCreate().ExportCertificatePem());

    public byte[] ExportPfx() => GetOrCreate().Export(X509ContentType.Pfx);

    public X509Certificate2 LoadForTransport() => GetOrCreate();

    private X509Certificate2 GetOrCreate()
    {
        lock (_lock)
        {
            if (_certificate != null) return _certificate;

            var dir = _appData.GetAppDataDir();
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, FileName);
            if (File.Exists(path))
            {
                _certificate = X509CertificateLoader.LoadPkcs12FromFile(path, null);
                return _certificate;
            }

            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest(
                $"CN=JalteTia POS {Environment.MachineName}", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509KeyUsageExtension(
                X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, critical: true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                new OidCollection { new Oid("1.3.6.1.5.5.7.3.2") }, critical: false)); // client authentication
            using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));

            var pfx = created.Export(X509ContentType.Pfx);
            File.WriteAllBytes(path, pfx);
            // The file holds the private key, so only the owner may read it.
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);

            // Reloaded from the PFX so the key is usable by the TLS stack on every platform.
            _certificate = X509CertificateLoader.LoadPkcs12(pfx, null);
            return _certificate;
        }
    }
}
