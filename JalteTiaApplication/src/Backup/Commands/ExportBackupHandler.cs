/*
 * Writes an encrypted backup of the database file into the requested directory and creates that
 * directory if needed. It copies the database to a temporary file and encrypts that copy into a
 * timestamped .fiscobackup file. It then deletes the copy and returns the backup's path and size.
 * A missing database file, or any exception, gives a failed response with a message.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;

namespace JalteTia.Application.Backup.Commands;

public class ExportBackupHandler : IRequestHandler<ExportBackupCommand, ExportBackupResponse>
{
    private readonly IBackupEncryption _encryption;
    private readonly IDatabaseMaintenance _database;

    public ExportBackupHandler(
        IBackupEncryption encryption,
        IDatabaseMaintenance database)
    {
        _encryption = encryption;
        _database = database;
    }

    public async Task<ExportBackupResponse> Handle(ExportBackupCommand command, CancellationToken ct)
    {
        try
        {
            if (!Directory.Exists(command.OutputDirectory))
                Directory.CreateDirectory(command.OutputDirectory);

            var dbPath = _database.DatabaseFilePath;
            if (!File.Exists(dbPath))
                return new ExportBackupResponse(false, null, 0, "Ficheiro de base de dados não encontrado.");

            // The GUID keeps temporary names unique, and the final name carries local time to the
            // second in yyyyMMdd-HHmmss form.
            var tempPath = Path.Combine(Path.GetTempPath(), $".ft-backup-{Guid.NewGuid():N}.tmp");
            var finalFileName = $"ft-backup-{DateTime.Now:yyyyMMdd-HHmmss}.fiscobackup";
            var finalPath = Path.Combine(command.OutputDirectory, finalFileName);

            // Pooled connections are released before the copy, so the copy is made after the
            // database layer lets go of them.
            _database.ReleaseConnectionPools();
            File.Copy(dbPath, tempPath, overwrite: true);

            try
            {
                await _encryption.EncryptFileAsync(tempPath, finalPath);
            }
            finally
            {
                // This runs whether encryption succeeds or throws, so the unencrypted copy is
                // removed either way. If encryption throws, the outer catch then turns the
                // exception into a failed response.
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
            }

            // The size reported is that of the encrypted output, not of the database file.
            var fileSize = new FileInfo(finalPath).Length;
            return new ExportBackupResponse(true, finalPath, fileSize, null);
        }
        catch (Exception ex)
        {
            return new ExportBackupResponse(false, null, 0, ex.Message);
        }
    }
}
