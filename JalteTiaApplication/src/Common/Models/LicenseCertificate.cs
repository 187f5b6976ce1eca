/*
 * Wraps an X.509 certificate and reads license details from its extensions. Each Extract method
 * scans the extensions in order and decodes the raw bytes of the first one whose OID starts with a
 * fixed prefix as text, using Encoding.Default. When no extension matches, it returns a fallback:
 * an empty string, null or zero. ExpiryDate defaults to the certificate's NotAfter until it is
 * set.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Common.Models;

public class LicenseCertificate : X509Certificate2
{
    public LicenseCertificate()
    {
    }

    public LicenseCertificate(string fileName, string password, X509KeyStorageFlags keyStorageFlags) : base(fileName,
        password, keyStorageFlags)
    {
    }

    public LicenseCertificate(X509Certificate2 certificate) : base(certificate)
    {
    }

    public LicenseCertificate(byte[] pfx, string password) : base(pfx, password)
    {
    }

    public LicenseCertificate(byte[] rawCert) : base(rawCert)
    {
    }

    /// <summary>
    /// Stays null until the ExpiryDate setter runs, and while it is null the getter reads NotAfter.
    /// </summary>
    private DateTime? _expiryDate;

    public virtual DateTime ExpiryDate
    {
        get => _expiryDate ?? NotAfter;
        set => _expiryDate = value;
    }

    public string ExtractEmail()
    {
        foreach (var extension in Extensions)
        {
            // This is a prefix match, so an OID such as 0.0.0.11.10 also passes the test, and the
            // first matching extension is the one used.
            if (extension.Oid?.Value?.StartsWith("0.0.0.11.1") == true)
            {
                return Encoding.Default.GetString(extension.RawData);
            }
        }

        return string.Empty;
    }

    public string ExtractHardwareId()
    {
        foreach (var extension in Extensions)
        {
            if (extension.Oid?.Value?.StartsWith("0.0.0.11.4") == true)
            {
                return Encoding.Default.GetString(extension.RawData);
            }
        }

        return string.Empty;
    }
    
    public LicenseTier? ExtractPackage()
    {
        foreach (var extension in Extensions)
        {
            if (extension.Oid?.Value?.StartsWith("0.0.0.11.2") == true)
            {
                var data = Encoding.Default.GetString(extension.RawData);
                // The match is exact and case-sensitive, so "Standard" or padded text yields null,
                // the same result as a missing extension.
                return data switch
                {
                    "standard" => LicenseTier.Standard,
                    "enterprise" => LicenseTier.Enterprise,
                    _ => null
                };
            }
        }

        return null;
    }

    public int ExtractActivationKeyId()
    {
        foreach (var extension in Extensions)
        {
            if (extension.Oid?.Value?.StartsWith("0.0.0.11.5") == true)
            {
                var data = Encoding.Default.GetString(extension.RawData);
                // Text that does not parse returns 0, the same as a missing extension; for
                // example, "42" gives 42 and "abc" gives 0.
                return int.TryParse(data, out var keyId) ? keyId : 0;
            }
        }

        return 0;
    }

    public string ExtractActivationKey()
    {
        foreach (var extension in Extensions)
        {
            if (extension.Oid?.Value?.StartsWith("0.0.0.11.6") == true)
            {
                return Encoding.Default.GetString(extension.RawData);
            }
        }

        return string.Empty;
    }
}
