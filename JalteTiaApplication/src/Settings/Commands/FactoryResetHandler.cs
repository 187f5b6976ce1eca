using JalteTia.Application.Common.Interfaces;
using FluentValidation;
using MediatR;

namespace JalteTia.Application.Settings.Commands;

public class FactoryResetHandler : IRequestHandler<FactoryResetCommand>
{
    private readonly IFactoryResetService _factoryResetService;
    private readonly IAuditLogger _auditLogger;

    public FactoryResetHandler(
        IFactoryResetService factoryResetService,
        IAuditLogger auditLogger)
    {
        _factoryResetService = factoryResetService;
        _auditLogger = auditLogger;
    }

    public async Task Handle(FactoryResetCommand command, CancellationToken cancellationToken)
    {
        // The audit entry is written before the reset runs. If logging throws, the reset never
        // starts, and if the reset fails, the entry still records the attempt.
        await _auditLogger.LogAsync(
            0,
            "System.FactoryReset", 
            nameof(FactoryResetCommand), 
            "Ripristino alle impostazioni di fabbrica", 
            null,
            null,
            details: "System.Admin");

        await _factoryResetService.ResetAsync();
    }
}

public class FactoryResetValidator : AbstractValidator<FactoryResetCommand>
{
    public FactoryResetValidator()
    {
        // Case-sensitive exact match of the word the view asks for, so "reset" or "RESET " with a
        // trailing space is rejected.
        RuleFor(x => x.ConfirmationPhrase)
            .Equal("RESET")
            .WithMessage("La frase di conferma non corrisponde ('RESET').");
    }
}
