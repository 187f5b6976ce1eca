namespace JalteTia.Application.Backup.Commands;

/// <summary>
/// FilePath and FileSizeBytes describe the encrypted backup; on failure ErrorMessage says why.
/// </summary>
public record ExportBackupResponse(bool Success, string? FilePath, long FileSizeBytes, string? ErrorMessage);
