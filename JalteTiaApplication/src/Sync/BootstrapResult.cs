/*
 * Sealed immutable record reporting bootstrap success, an optional error reason, an optional
 * backup file path and a wiped count.
 */
namespace JalteTia.Application.Sync;

public sealed record BootstrapResult(
    bool Success,
    string? ErrorReason,
    string? BackupFilePath,
    int WipedCount);
