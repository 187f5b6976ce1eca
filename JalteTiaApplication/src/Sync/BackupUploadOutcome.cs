/*
 * Immutable record reporting a backup upload's success, byte size, optional file name, optional
 * error message and queued flag.
 */
namespace JalteTia.Application.Sync;

public record BackupUploadOutcome(
    bool Success,
    long FileSizeBytes,
    string? FileName,
    string? ErrorMessage,
    bool Queued);
