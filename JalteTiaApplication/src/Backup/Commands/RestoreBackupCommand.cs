using MediatR;

namespace JalteTia.Application.Backup.Commands;

/// <summary>
/// Restores the database from an encrypted backup; ConfirmationPhrase must be typed exactly.
/// </summary>
public record RestoreBackupCommand(string BackupFilePath, string ConfirmationPhrase) : IRequest<RestoreBackupResponse>;

public record RestoreBackupResponse(bool Success, string? ErrorMessage);
