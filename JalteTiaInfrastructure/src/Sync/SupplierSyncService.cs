using System.Globalization;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Keeps the local supplier table in step with the server's delta feed; one semaphore serializes
/// pulls on this instance.
/// </summary>
public class SupplierSyncService(
    IServiceProvider serviceProvider,
    ISyncApiClient apiClient,
    ILogger<SupplierSyncService> logger) : ISupplierSyncService
{
    private const string WatermarkKey = "Suppliers.LastSync";

    private readonly IServiceProvider _serviceProvider = serviceProvider;
    private readonly ISyncApiClient _apiClient = apiClient;
    private readonly ILogger<SupplierSyncService> _logger = logger;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task HandleSuppliersChangedAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try { await PullSuppliersAsync(ct); }
        finally { _gate.Release(); }
    }

    public async Task FullPullAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            // The watermark is blanked, so the pull carries no LastSync and fetches every
            // supplier. Rows are upserted rather than cleared first, because purchase orders
            // refer to them.
            await ClearWatermarkAsync(ct);
            await PullSuppliersAsync(ct);
        }
        finally { _gate.Release(); }
    }

    private async Task<(string? ApiUrl, DateTime? LastSync)> ReadAsync(CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var apiUrl = await settings.GetAsync("Sync.ApiUrl");
        var lastSyncRaw = await settings.GetAsync(WatermarkKey);
        DateTime? lastSync = null;
        if (!string.IsNullOrWhiteSpace(lastSyncRaw) &&
            DateTime.TryParse(lastSyncRaw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
            lastSync = parsed;
        return (apiUrl, lastSync);
    }

    private async Task WriteWatermarkAsync(DateTime timestamp, CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        await settings.SetAsync(WatermarkKey, timestamp.ToString("O", CultureInfo.InvariantCulture));
    }

    private async Task ClearWatermarkAsync(CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        await settings.SetAsync(WatermarkKey, "");
    }

    private async Task PullSuppliersAsync(CancellationToken ct)
    {
        var (apiUrl, lastSync) = await ReadAsync(ct);
        if (string.IsNullOrWhiteSpace(apiUrl)) return;

        var response = await _apiClient.GetSuppliersDeltaAsync(apiUrl, lastSync, ct);
        if (response == null)
        {
            _logger.LogWarning("Suppliers delta pull failed");
            return;
        }

        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

        foreach (var dto in response.Items)
        {
            var local = await db.Suppliers.FirstOrDefaultAsync(s => s.Id == dto.Id, ct);
            if (local == null)
            {
                local = new Supplier { Id = dto.Id };
                db.Suppliers.Add(local);
            }
            local.Name = dto.Name;
            local.ContactPerson = dto.ContactName;
            local.Email = dto.Email;
            local.Phone = dto.Phone;
            local.IsActive = dto.IsActive;
        }

        // The watermark moves only after the changes are saved, so a failed save leaves the same
        // delta to be fetched again.
        await db.SaveChangesAsync(ct);
        await WriteWatermarkAsync(response.ServerTimestamp, ct);
        _logger.LogInformation("Suppliers delta pulled: {Count} items", response.Items.Count);
    }
}
