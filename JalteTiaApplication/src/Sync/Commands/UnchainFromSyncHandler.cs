using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Sync.Commands;

/// <summary>
/// Unlinks this device from the back office: removes the settings the activation wrote (URL,
/// switches, device profile), so pushes, pulls and the status poll find no back office and the
/// catalogue and cashiers are editable again, and closes the hub connection. Local data and the
/// device certificate stay.
/// </summary>
public class UnchainFromSyncHandler : IRequestHandler<UnchainFromSyncCommand>
{
    public static readonly string[] Keys =
    [
        "Sync.ApiUrl", "Sync.IsActivated", "Sync.Enabled",
        SettingKeys.DeviceId, SettingKeys.DeviceName, SettingKeys.AssignedStoreProfileName,
        "Sync.StoreId", "Sync.LicenseTier",
    ];

    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISyncHubClient _hub;

    public UnchainFromSyncHandler(IJalteTiaDbContext dbContext, ISyncHubClient hub)
    {
        _dbContext = dbContext;
        _hub = hub;
    }

    public async Task Handle(UnchainFromSyncCommand request, CancellationToken cancellationToken)
    {
        var settings = await _dbContext.Settings.Where(s => Keys.Contains(s.Key)).ToListAsync(cancellationToken);
        _dbContext.Settings.RemoveRange(settings);
        await _dbContext.SaveChangesAsync(cancellationToken);
        await _hub.StopAsync();
    }
}
