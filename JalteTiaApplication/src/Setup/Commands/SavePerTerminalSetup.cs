/*
 * Saves per-terminal setup choices: the handler writes each field to its own settings key, storing
 * booleans as the strings "true" or "false", and the validator limits the port and backup path.
 */
using JalteTia.Application.Common.Interfaces;
using FluentValidation;
using MediatR;

namespace JalteTia.Application.Setup.Commands;

public record SavePerTerminalSetupCommand(
    string SdcPort,
    bool HotelModeEnabled,
    bool RestaurantModeEnabled,
    bool InventoryEnabled,
    string BackupPath) : IRequest<Unit>;

public class SavePerTerminalSetupHandler : IRequestHandler<SavePerTerminalSetupCommand, Unit>
{
    private readonly ISettingsService _settings;

    public SavePerTerminalSetupHandler(ISettingsService settings) => _settings = settings;

    public async Task<Unit> Handle(SavePerTerminalSetupCommand request, CancellationToken ct)
    {
        await _settings.SetAsync(SettingKeys.SdcPort, request.SdcPort);
        // Lowercase literals are written because bool.ToString() yields "True" or "False".
        await _settings.SetAsync(SettingKeys.HotelModeEnabled, request.HotelModeEnabled ? "true" : "false");
        await _settings.SetAsync(SettingKeys.RestaurantModeEnabled, request.RestaurantModeEnabled ? "true" : "false");
        await _settings.SetAsync(SettingKeys.InventoryEnabled, request.InventoryEnabled ? "true" : "false");
        await _settings.SetAsync(SettingKeys.BackupPath, request.BackupPath);
        return Unit.Value;
    }
}

public class SavePerTerminalSetupValidator : AbstractValidator<SavePerTerminalSetupCommand>
{
    public SavePerTerminalSetupValidator()
    {
        RuleFor(x => x.SdcPort)
            .NotEmpty()
            .Must(p => string.IsNullOrWhiteSpace(p) || int.TryParse(p, out var n) && n is >= 1 and <= 65535)
            .WithMessage("SDC port must be 1..65535.");

        // NotEmpty rejects null or whitespace paths; the path can be at most 500 characters.
        RuleFor(x => x.BackupPath).NotEmpty().MaximumLength(500);
    }
}
