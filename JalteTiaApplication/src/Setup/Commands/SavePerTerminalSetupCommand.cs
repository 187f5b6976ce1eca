using MediatR;

namespace JalteTia.Application.Setup.Commands;

/// <summary>
/// The part of the wizard config that is per terminal install.
/// </summary>
public record SavePerTerminalSetupCommand(
    string SdcPort,
    bool HotelModeEnabled,
    bool RestaurantModeEnabled,
    bool InventoryEnabled,
    string? BackupPath) : IRequest<Unit>;
