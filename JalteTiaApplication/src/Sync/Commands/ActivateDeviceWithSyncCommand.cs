/*
 * MediatR request carrying an API URL and a registration code, whose handler returns an
 * ActivateDeviceWithSyncResult.
 */
using MediatR;

namespace JalteTia.Application.Sync.Commands;

public record ActivateDeviceWithSyncCommand(
    string ApiUrl,
    string RegistrationCode) : IRequest<ActivateDeviceWithSyncResult>;
