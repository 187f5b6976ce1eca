/*
 * Defines a MediatR request carrying a sync server URL and device details, and FluentValidation
 * rules that check its fields.
 */
using JalteTia.Application.Common.Interfaces;
using FluentValidation;
using MediatR;

namespace JalteTia.Application.Setup.Commands;

public record RunSyncBootstrapCommand(
    string ApiUrl,
    string? RegistrationCode,
    string? DeviceName,
    string? TerminalId) : IRequest<RunSyncBootstrapResult>;

public class RunSyncBootstrapValidator : AbstractValidator<RunSyncBootstrapCommand>
{
    public RunSyncBootstrapValidator()
    {
        RuleFor(x => x.ApiUrl)
            .NotEmpty()
            .Must(u => Uri.IsWellFormedUriString(u, UriKind.Absolute))
            .WithMessage("API URL must be an absolute URL (e.g. https://server/api/v1/).");

        // NotEmpty also fails on null, so this nullable code is required in practice.
        RuleFor(x => x.RegistrationCode).NotEmpty().MaximumLength(20);
        RuleFor(x => x.DeviceName).MaximumLength(100);
    }
}
