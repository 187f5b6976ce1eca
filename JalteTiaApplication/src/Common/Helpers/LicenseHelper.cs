/*
 * Loads a license certificate from the user's application data folder, opening it with a password
 * derived from this machine's hardware id. The certificate is returned only if the hardware id
 * embedded in it matches the current one. ValidateCertificateBySignature separately checks that a
 * certificate chains to a given CA and has not expired.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using JalteTia.Application.Common.Models;

namespace JalteTia.Application.Common.Helpers;

public static class LicenseHelper
{
    private static readonly string LicensePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CydeVik", "license.p12");
    private static readonly string CaPath = Path.Combine(AppContext.BaseDirectory, "CydeVik_CA.crt");

    public static string BaseUrl => "https://licensing.example/api";

    /// <summary>
    /// AES-encrypts the hardware id plus a fixed suffix with a fixed key and IV, then
    /// Base64-encodes it. The result is the same on every call on one machine. The key string must
    /// encode to 16, 24 or 32 bytes and the IV to 16 bytes, or the setters throw.
    /// </summary>
    public static string GetPassword()
    {
        var rawPassword = GetHardwareId() + "_CydeVik_Lic_V1";
        var keyString = "REPLACE_WITH_32_CHAR_SECRET_KEY!";
        var ivString = "REPLACE_IV_16_CH";

        using var aes = Aes.Create();
        aes.Key = System.Text.Encoding.UTF8.GetBytes(keyString);
        aes.IV = System.Text.Encoding.UTF8.GetBytes(ivString);

        using var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
        using var ms = new MemoryStream();
        // The inner using blocks must close before ms.ToArray() so that the CryptoStream writes
        // its final padded block.
        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
        using (var sw = new StreamWriter(cs))
        {
            sw.Write(rawPassword);
        }

        return Convert.ToBase64String(ms.ToArray());
    }

    /// <summary>
    /// Hashes the machine and domain names with SHA-256 and keeps the first 16 hex characters,
    /// which are the first 8 bytes. It returns "UNKNOWN-DEVICE" if anything throws.
    /// </summary>
    public static string GetHardwareId()
    {
        try
        {
            var rawId = Environment.MachineName + "-" + Environment.UserDomainName;
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(rawId));
                return Convert.ToHexString(hash).Substring(0, 16);
            }
        }
        catch { return "UNKNOWN-DEVICE"; }
    }

    public static string GetLicensePath() => LicensePath;
    public static string GetCaPath() => CaPath;

    public static LicenseCertificate? GetLicenseCertificate()
    {
        if (!File.Exists(LicensePath)) return null;

        try
        {
            // A wrong password or an unreadable file throws, and the catch below turns this into
            // null.
            var cert = new LicenseCertificate(LicensePath, GetPassword(), GetKeyStorageFlags());
            
            var embeddedHwId = cert.ExtractHardwareId();
            var currentHwId = GetHardwareId();
            
            // A license copied from another machine carries a different embedded id and is
            // rejected here.
            if (embeddedHwId != currentHwId) return null;

            return cert;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Windows keeps the private key in the user's persisted store. macOS does not support
    /// EphemeralKeySet, so it uses the default. Other systems keep the key in memory only.
    /// </summary>
    public static X509KeyStorageFlags GetKeyStorageFlags()
    {
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
        {
            return X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet;
        }
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
        {
            return X509KeyStorageFlags.DefaultKeySet;
        }
        // Linux
        return X509KeyStorageFlags.EphemeralKeySet;
    }

    public static bool ValidateCertificateBySignature(X509Certificate2 licenseCert, X509Certificate2 caCert)
    {
        using var chain = new X509Chain();
        chain.ChainPolicy.ExtraStore.Add(caCert);
        // AllowUnknownCertificateAuthority lets Build succeed when the CA is not in the system
        // trust store, and revocation lists are not consulted.
        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

        var isValid = chain.Build(licenseCert);
        
        // Element 1 is the leaf's issuer, and comparing thumbprints requires that issuer to be
        // exactly this CA, not just any CA that chains.
        bool isSignedByCA = chain.ChainElements.Count > 1 && 
                            chain.ChainElements[1].Certificate.Thumbprint == caCert.Thumbprint;

        // Only the expiry is checked here, compared with the current time.
        bool isValidNow = licenseCert.NotAfter > DateTime.UtcNow;

        return isValid && isSignedByCA && isValidNow;
    }
}
