using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;

namespace JalteTia.Infrastructure.Sync;

// Cloud owns the cashier roster. A store syncing cloud cashiers must treat
// them as read-only locally; writes happen in the cloud and sync down.
public class CashierWritePolicy : ICashierWritePolicy
{
    private readonly IServiceProvider _serviceProvider;

    public CashierWritePolicy(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Writes are allowed unless Sync.Enabled is "true" in any letter case; a missing value or any
    /// other value permits local edits.
    /// </summary>
    public async Task<bool> CanWriteCashiersAsync(CancellationToken ct = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        // The null fallback keeps a null from the settings service counting as sync disabled.
        var enabled = await settings.GetAsync("Sync.Enabled", "false") ?? "false";
        return !string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase);
    }
}
