/*
 * Hashes PINs with PBKDF2-SHA256 at 100,000 iterations and a new random 16-byte salt for each
 * hash. It stores the salt and hash as Base64 in the form "salt:hash", so Verify can recompute the
 * hash with the same salt.
 */
using System.Security.Cryptography;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Infrastructure.Services;

public class PinHasher : IPinHasher
{
    private const int SaltSize = 16;
    private const int HashSize = 32;
    private const int Iterations = 100_000;

    public string Hash(string pin)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var hash = Rfc2898DeriveBytes.Pbkdf2(pin, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
    }

    public bool Verify(string pin, string storedHash)
    {
        var parts = storedHash.Split(':');
        // A stored value that does not have exactly one colon returns false, while malformed
        // Base64 in either part throws.
        if (parts.Length != 2) return false;

        var salt = Convert.FromBase64String(parts[0]);
        var storedHashBytes = Convert.FromBase64String(parts[1]);

        var hash = Rfc2898DeriveBytes.Pbkdf2(pin, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        return CryptographicOperations.FixedTimeEquals(hash, storedHashBytes);
    }
}
