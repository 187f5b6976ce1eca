/*
 * A MediatR request to export a backup into the given output directory.
 */
using MediatR;

namespace JalteTia.Application.Backup.Commands;

public record ExportBackupCommand(string OutputDirectory) : IRequest<ExportBackupResponse>;
