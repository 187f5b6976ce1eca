using System.Text;
using JalteTia.Application.Common.Interfaces;
using MediatR;

namespace JalteTia.Application.Sync.Commands;

/// <summary>
/// Registers this device with the back office: sends the registration code and the device
/// certificate's public PEM, and on success stores the back office URL, turns sync on and keeps
/// the device profile under the keys the status monitor, the bootstrap and the sync services read.
/// A refusal is returned with the back office's message and changes nothing.
/// </summary>
public class ActivateDeviceWithSyncHandler : IRequestHandler<ActivateDeviceWithSyncCommand, ActivateDeviceWithSyncResult>
{
    private readonly ISyncApiClient _apiClient;
    private readonly ISyncCertificateService _certificates;
    private readonly ISettingsService _settings;

    public ActivateDeviceWithSyncHandler(ISyncApiClient apiClient, ISyncCertificateService certificates, ISettingsService settings)
    {
        _apiClient = apiClient;
        _certificates = certificates;
        _settings = settings;
    }

    public async Task<ActivateDeviceWithSyncResult> Handle(ActivateDeviceWithSyncCommand request, CancellationToken cancellationToken)
    {
        var pem = Encoding.UTF8.GetString(_certificates.ExportPublicPem());
        var result = await _apiClient.ActivateAsync(request.ApiUrl, new SyncActivateRequest(request.RegistrationCode, pem), cancellationToken);
        if (!result.Success)
            return new ActivateDeviceWithSyncResult(false, result.Error ?? "The back office refused the activation.", null);

        await _settings.SetAsync("Sync.ApiUrl", request.ApiUrl);
        if (result.Profile is { } profile)
        {
            await _settings.SetAsync(SettingKeys.DeviceId, profile.Id.ToString());
            await _settings.SetAsync(SettingKeys.DeviceName, profile.Name);
            await _settings.SetAsync(SettingKeys.AssignedStoreProfileName, profile.StoreName);
            await _settings.SetAsync("Sync.StoreId", profile.StoreId.ToString());
            await _settings.SetAsync("Sync.LicenseTier", profile.LicenseTier);
        }
        await _settings.SetAsync("Sync.IsActivated", "true");
        await _settings.SetAsync("Sync.Enabled", "true");
        return new ActivateDeviceWithSyncResult(true, null, result.Profile);
    }
}
