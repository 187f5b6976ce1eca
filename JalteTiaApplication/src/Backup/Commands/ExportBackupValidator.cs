/*
 * Rejects an export request whose output directory is null, empty or whitespace.
 */
using FluentValidation;

namespace JalteTia.Application.Backup.Commands;

public class ExportBackupValidator : AbstractValidator<ExportBackupCommand>
{
    public ExportBackupValidator()
    {
        RuleFor(x => x.OutputDirectory).NotEmpty();
    }
}
