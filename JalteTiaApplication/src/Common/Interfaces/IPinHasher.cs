/*
 * Hashes a PIN into a string and verifies a PIN against a stored hash.
 */
namespace JalteTia.Application.Common.Interfaces;

public interface IPinHasher
{
    string Hash(string pin);
    bool Verify(string pin, string storedHash);
}
