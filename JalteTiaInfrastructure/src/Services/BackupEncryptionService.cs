using System.Security.Cryptography;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Infrastructure.Services;

/// <summary>
/// Encrypts whole backup files with AES-256-CBC and seals them with HMAC-SHA256
/// (encrypt-then-MAC). The key is this installation's own: 64 random bytes kept in
/// "backup.key" in the app data folder, created on first use. A backup can therefore only be
/// restored where that key file is present.
///
/// File layout: "JTB1" | IV (16) | ciphertext | HMAC-SHA256 over everything before it (32).
/// </summary>
public sealed class BackupEncryptionService : IBackupEncryption
{
    private static readonly byte[] Magic = "JTB1"u8.ToArray();
    private const int IvLength = 16;
    private const int MacLength = 32;
    private const string KeyFileName = "backup.key";

    private readonly IAppDataPathProvider _appData;
    private readonly object _keyLock = new();
    private byte[]? _key;

    public BackupEncryptionService(IAppDataPathProvider appData)
    {
        _appData = appData;
    }

    public async Task EncryptFileAsync(string sourcePath, string destinationPath)
    {
        var (encKey, macKey) = SplitKey(GetOrCreateKey());
        using var aes = Aes.Create();
        aes.Key = encKey;
        aes.GenerateIV();

        await using (var output = new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
        {
            await output.WriteAsync(Magic);
            await output.WriteAsync(aes.IV);
            await using var cipher = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write, leaveOpen: true);
            await using var input = File.OpenRead(sourcePath);
            await input.CopyToAsync(cipher);
        }

        // The tag covers the header and the ciphertext and is appended after them.
        byte[] tag;
        using (var hmac = new HMACSHA256(macKey))
        await using (var written = File.OpenRead(destinationPath))
            tag = await hmac.ComputeHashAsync(written);
        await using (var output = new FileStream(destinationPath, FileMode.Append, FileAccess.Write))
            await output.WriteAsync(tag);
    }

    public async Task DecryptFileAsync(string sourcePath, string destinationPath)
    {
        var (encKey, macKey) = SplitKey(GetOrCreateKey());
        var length = new FileInfo(sourcePath).Length;
        if (length < Magic.Length + IvLength + MacLength)
            throw new CryptographicException("The file is not a JalteTia backup.");

        var bodyLength = length - MacLength;
        await using var input = File.OpenRead(sourcePath);

        // The tag is checked before anything is decrypted, so a wrong key or a damaged file fails
        // without writing output.
        using (var hmac = new HMACSHA256(macKey))
        {
            var expected = await hmac.ComputeHashAsync(new BoundedStream(input, bodyLength));
            var actual = new byte[MacLength];
            input.Position = bodyLength;
            await input.ReadExactlyAsync(actual);
            if (!CryptographicOperations.FixedTimeEquals(expected, actual))
                throw new CryptographicException("The backup file is damaged or was made with another key.");
        }

        input.Position = 0;
        var header = new byte[Magic.Length + IvLength];
        await input.ReadExactlyAsync(header);
        if (!header.AsSpan(0, Magic.Length).SequenceEqual(Magic))
            throw new CryptographicException("The file is not a JalteTia backup.");

        using var aes = Aes.Create();
        aes.Key = encKey;
        aes.IV = header[Magic.Length..];
        await using var output = new FileStream(destinationPath, FileMode.Create, FileAccess.Write);
        await using var cipher = new CryptoStream(new BoundedStream(input, bodyLength - header.Length), aes.CreateDecryptor(), CryptoStreamMode.Read);
        await cipher.CopyToAsync(output);
    }

    private byte[] GetOrCreateKey()
    {
        lock (_keyLock)
        {
            if (_key != null) return _key;
            var dir = _appData.GetAppDataDir();
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, KeyFileName);
            if (File.Exists(path))
            {
                _key = File.ReadAllBytes(path);
                if (_key.Length != 64)
                    throw new CryptographicException($"The backup key file '{path}' is damaged.");
            }
            else
            {
                _key = RandomNumberGenerator.GetBytes(64);
                File.WriteAllBytes(path, _key);
                if (!OperatingSystem.IsWindows())
                    File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            return _key;
        }
    }

    private static (byte[] EncKey, byte[] MacKey) SplitKey(byte[] key) => (key[..32], key[32..]);

    /// <summary>Reads at most a given number of bytes from the current position of a stream.</summary>
    private sealed class BoundedStream : Stream
    {
        private readonly Stream _inner;
        private long _remaining;
        public BoundedStream(Stream inner, long length) { _inner = inner; _remaining = length; }
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_remaining <= 0) return 0;
            var n = _inner.Read(buffer, offset, (int)Math.Min(count, _remaining));
            _remaining -= n;
            return n;
        }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
