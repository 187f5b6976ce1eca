/*
 * Refreshes organization metadata from the sync server when told it has changed. Behind a
 * one-at-a-time gate, it resolves settings and a mediator from a new scope and fetches bootstrap
 * metadata from the Sync.ApiUrl address. It then passes that metadata to
 * ApplyBootstrapMetadataCommand; a blank address or a null response ends the call quietly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Setup.Commands;
using JalteTia.Application.Sync;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

public class OrgMetadataSyncService : IOrgMetadataSyncService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ISyncApiClient _apiClient;
    private readonly ILogger<OrgMetadataSyncService> _logger;
    /// <summary>
    /// Lets only one refresh per instance run at a time; a second call waits until the first one
    /// releases the gate.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public OrgMetadataSyncService(
        IServiceProvider serviceProvider,
        ISyncApiClient apiClient,
        ILogger<OrgMetadataSyncService> logger)
    {
        _serviceProvider = serviceProvider;
        _apiClient = apiClient;
        _logger = logger;
    }

    public async Task HandleOrgMetadataChangedAsync(CancellationToken ct = default)
    {
        // The wait sits outside the try, so a cancelled wait throws to the caller without
        // releasing a slot it never took.
        await _gate.WaitAsync(ct);
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            var mediator = scope.ServiceProvider.GetRequiredService<ISender>();

            var url = await settings.GetAsync("Sync.ApiUrl");
            if (string.IsNullOrWhiteSpace(url))
            {
                _logger.LogDebug("OrgMetadataChanged ignored: no SyncApiUrl configured");
                return;
            }

            var meta = await _apiClient.GetBootstrapMetadataAsync(url, ct);
            if (meta is null)
            {
                _logger.LogWarning("OrgMetadataChanged: bootstrap-metadata endpoint returned null");
                return;
            }

            await mediator.Send(new ApplyBootstrapMetadataCommand(meta), ct);
            _logger.LogInformation("OrgMetadataChanged applied: org={Org}", meta.OrganizationName);
        }
        catch (Exception ex)
        {
            // Every exception thrown after the gate is taken, cancellation included, is logged and
            // not rethrown, and finally then frees the gate.
            _logger.LogWarning(ex, "OrgMetadataChanged refresh failed");
        }
        finally
        {
            _gate.Release();
        }
    }
}
