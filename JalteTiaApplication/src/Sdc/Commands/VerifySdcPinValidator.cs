using FluentValidation;
using MediatR;

namespace JalteTia.Application.Sdc.Commands;

/// <summary>
/// Valida il comando di verifica PIN: il PIN è obbligatorio
/// e deve essere composto esattamente da 4 cifre numeriche.
/// </summary>
public class VerifySdcPinValidator : AbstractValidator<VerifySdcPinCommand>
{
    public VerifySdcPinValidator()
    {
        // Only ASCII digits pass, because [0-9] excludes other Unicode digits that \d would
        // accept. "0427" passes, while "427", "04270" and "04a7" fail.
        RuleFor(x => x.Pin)
            .NotEmpty()
            .Matches(@"^[0-9]{4}$")
            .WithMessage("Il PIN deve essere composto esattamente da 4 cifre numeriche.");
    }
}
