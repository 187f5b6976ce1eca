/*
 * Pulls customer changes from a remote sync API into the local database, using a timestamp
 * watermark kept in settings. Both public methods take a single-slot semaphore, so within one
 * instance a delta pull and a full pull never overlap. A full pull deletes every local customer,
 * blanks the watermark and then pulls with no watermark. Each pull reads the API URL and
 * watermark, applies the returned items, saves, and then stores the server's timestamp as the next
 * watermark. Settings and the database are resolved from a fresh scope for each step.
 */
using System.Globalization;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

public class CustomerSyncService(
    IServiceProvider serviceProvider,
    ISyncApiClient apiClient,
    ILogger<CustomerSyncService> logger) : ICustomerSyncService
{
    private readonly IServiceProvider _serviceProvider = serviceProvider;
    private readonly ISyncApiClient _apiClient = apiClient;
    private readonly ILogger<CustomerSyncService> _logger = logger;
    /// <summary>
    /// Shared by both public methods, so only one pull runs at a time per instance.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task HandleCustomersDeltaAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try { await PullCustomersAsync(ct); }
        finally { _gate.Release(); }
    }

    public async Task FullPullAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            db.Customers.RemoveRange(db.Customers);
            await db.SaveChangesAsync(ct);
            await ClearWatermarkAsync(ct);
            _logger.LogInformation("Customer local table cleared for full pull");
            // Pulled inside the gate, so a delta pull cannot read the blank watermark and insert
            // the same customers alongside it.
            await PullCustomersAsync(ct);
        }
        finally { _gate.Release(); }

        // Read after the gate is released. A pull returns quietly when the URL is blank or the API
        // returns null, which leaves the watermark blank; this check turns those cases into an
        // exception.
        var (_, pulledAt) = await ReadAsync(ct);
        if (pulledAt is null)
            throw new InvalidOperationException("Customer full pull did not complete");
    }

    private async Task<(string ApiUrl, DateTime? LastSync)> ReadAsync(CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var apiUrl = await settings.GetAsync("Sync.ApiUrl");
        var lastSyncRaw = await settings.GetAsync("Customers.LastSync");
        DateTime? lastSync = null;
        // A blank or unparsable value yields a null lastSync. RoundtripKind keeps the Kind written
        // by the "O" format, so a value ending in Z parses back as UTC.
        if (!string.IsNullOrWhiteSpace(lastSyncRaw) &&
            DateTime.TryParse(lastSyncRaw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
            lastSync = parsed;
        return (apiUrl, lastSync);
    }

    private async Task WriteWatermarkAsync(DateTime timestamp, CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        // The "O" round-trip format matches the RoundtripKind parse in ReadAsync.
        await settings.SetAsync("Customers.LastSync", timestamp.ToString("O", CultureInfo.InvariantCulture));
    }

    private async Task ClearWatermarkAsync(CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        // ReadAsync reads an empty string back as null, so the next pull passes no watermark.
        await settings.SetAsync("Customers.LastSync", "");
    }

    private async Task PullCustomersAsync(CancellationToken ct)
    {
        var (apiUrl, lastSync) = await ReadAsync(ct);
        // With no URL configured, nothing is pulled and the watermark stays as it is.
        if (string.IsNullOrWhiteSpace(apiUrl)) return;

        var response = await _apiClient.GetCustomersDeltaAsync(apiUrl, lastSync, ct);
        // Returns before touching the database, so the watermark is unchanged and the next pull
        // asks from the same point.
        if (response == null)
        {
            _logger.LogWarning("Customers delta pull failed");
            return;
        }

        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

        foreach (var dto in response.Items)
        {
            // A merged customer is removed locally instead of updated. If no local row has that
            // Id, nothing happens.
            if (dto.MergedIntoId.HasValue)
            {
                var existing = await db.Customers.FirstOrDefaultAsync(c => c.Id == dto.Id, ct);
                if (existing != null) db.Customers.Remove(existing);
                continue;
            }

            // An unknown or null type string falls back to the enum's default value.
            var type = Enum.TryParse<CustomerType>(dto.CustomerType, out var parsed) ? parsed : default;

            var local = await db.Customers.FirstOrDefaultAsync(c => c.Id == dto.Id, ct);
            if (local == null)
            {
                // Items flagged as duplicates are not inserted. An existing local row with the
                // same Id is still updated in the else branch.
                if (!dto.IsDuplicate)
                {
                    // CreatedAt takes the item's UpdatedAt value.
                    db.Customers.Add(new Customer
                    {
                        Id = dto.Id,
                        Name = dto.Name,
                        TaxId = dto.TaxId,
                        BusinessId = dto.BusinessId,
                        CustomerType = type,
                        Address = dto.Address,
                        City = dto.City,
                        Email = dto.Email,
                        Phone = dto.Phone,
                        CreatedAt = dto.UpdatedAt,
                        UpdatedAt = dto.UpdatedAt,
                    });
                }
            }
            else
            {
                local.Name = dto.Name;
                local.TaxId = dto.TaxId;
                local.BusinessId = dto.BusinessId;
                local.CustomerType = type;
                local.Address = dto.Address;
                local.City = dto.City;
                local.Email = dto.Email;
                local.Phone = dto.Phone;
                local.UpdatedAt = dto.UpdatedAt;
            }
        }

        // All changes are saved in one call before the watermark moves, so a failed save leaves
        // the old watermark in place.
        await db.SaveChangesAsync(ct);
        // The server's timestamp, not the local clock, becomes the next watermark.
        await WriteWatermarkAsync(response.ServerTimestamp, ct);
        _logger.LogInformation("Customers delta pulled: {Count} items", response.Items.Count);
    }
}
