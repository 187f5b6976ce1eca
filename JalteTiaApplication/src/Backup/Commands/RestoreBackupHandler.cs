/*
 * Restores the database from an encrypted backup by decrypting it to a temp file, checking for the
 * SQLite header, and then overwriting the live database file. Any failure, including an exception,
 * comes back as an unsuccessful response with a message instead of being thrown.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;

namespace JalteTia.Application.Backup.Commands;

public class RestoreBackupHandler : IRequestHandler<RestoreBackupCommand, RestoreBackupResponse>
{
    private readonly IBackupEncryption _encryption;
    private readonly IDatabaseMaintenance _database;

    public RestoreBackupHandler(IBackupEncryption encryption, IDatabaseMaintenance database)
    {
        _encryption = encryption;
        _database = database;
    }

    public async Task<RestoreBackupResponse> Handle(RestoreBackupCommand command, CancellationToken ct)
    {
        try
        {
            if (!File.Exists(command.BackupFilePath))
                return new RestoreBackupResponse(false, "El archivo de respaldo no existe");

            // A new GUID on each call gives concurrent restores separate temp files.
            var tempDecryptedPath = Path.Combine(Path.GetTempPath(), $"jaltetia_restore_{Guid.NewGuid()}.db");
            try
            {
                await _encryption.DecryptFileAsync(command.BackupFilePath, tempDecryptedPath);

                var headerBytes = new byte[16];
                await using (var fs = File.OpenRead(tempDecryptedPath))
                {
                    var bytesRead = await fs.ReadAsync(headerBytes, ct);
                    var header = System.Text.Encoding.ASCII.GetString(headerBytes, 0, 15);
                    // Sixteen bytes are read but only the first 15 are compared, so a file shorter
                    // than 16 bytes fails even if its start matches.
                    if (bytesRead < 16 || header != "SQLite format 3")
                        return new RestoreBackupResponse(false, "El archivo de respaldo no contiene una base de datos SQLite válida");
                }

                // Pooled connections are dropped before the live file beneath them is replaced.
                _database.ReleaseConnectionPools();
                File.Copy(tempDecryptedPath, _database.DatabaseFilePath, overwrite: true);
                return new RestoreBackupResponse(true, null);
            }
            finally
            {
                // Runs after success, header rejection or an exception alike, so the decrypted
                // copy is removed before the call returns.
                if (File.Exists(tempDecryptedPath)) File.Delete(tempDecryptedPath);
            }
        }
        catch (Exception ex)
        {
            return new RestoreBackupResponse(false, ex.Message);
        }
    }
}
