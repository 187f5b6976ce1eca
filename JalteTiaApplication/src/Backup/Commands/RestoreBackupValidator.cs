/*
 * Allows a restore only when a backup path is given and the confirmation phrase is exactly
 * RESTORE, matched case-sensitively.
 */
using FluentValidation;

namespace JalteTia.Application.Backup.Commands;

public class RestoreBackupValidator : AbstractValidator<RestoreBackupCommand>
{
    public RestoreBackupValidator()
    {
        RuleFor(x => x.BackupFilePath).NotEmpty();
        RuleFor(x => x.ConfirmationPhrase).Equal("RESTORE").WithMessage("Frase de confirmación incorrecta");
    }
}
