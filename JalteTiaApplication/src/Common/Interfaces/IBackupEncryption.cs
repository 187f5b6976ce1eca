namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Service for encrypting and decrypting backup files.
/// </summary>
public interface IBackupEncryption
{
    /// <summary>
    /// Encrypts a source file to a destination path.
    /// </summary>
    Task EncryptFileAsync(string sourcePath, string destinationPath);

    /// <summary>
    /// Decrypts an encrypted source file to a destination path.
    /// </summary>
    Task DecryptFileAsync(string sourcePath, string destinationPath);
}
