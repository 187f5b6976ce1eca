using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;

namespace JalteTia.Infrastructure.Sync;

// Cloud owns the product/category catalog. A store syncing the cloud catalog must treat
// it as read-only locally; writes happen in the cloud and sync down.
public class CatalogWritePolicy : ICatalogWritePolicy
{
    private readonly IServiceProvider _serviceProvider;

    public CatalogWritePolicy(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Writes are allowed unless Sync.Enabled is "true" in any letter case; a missing value or any
    /// other value permits local edits.
    /// </summary>
    public async Task<bool> CanWriteCatalogAsync(CancellationToken ct = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var enabled = await settings.GetAsync("Sync.Enabled", "false") ?? "false";
        return !string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase);
    }
}
