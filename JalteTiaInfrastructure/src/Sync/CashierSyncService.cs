/*
 * Keeps the local Cashiers table in step with a remote sync API. An incremental pull reads the API
 * URL and a timestamp watermark from settings, asks the API for the changes since that watermark,
 * inserts or updates each returned cashier by Id, saves, and then stores the server's timestamp as
 * the new watermark. A full pull deletes every local cashier and clears the watermark before
 * pulling, and it holds the same semaphore throughout. Each database or settings access creates
 * its own DI scope, so no context instance is shared between calls.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using JalteTia.Application.Sync;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Infrastructure.Sync;

public class CashierSyncService : ICashierSyncService
{
    /// <summary>
    /// Only one holder at a time, and it is not reentrant, so PullCashiersAsync must not take it
    /// itself; both public entry points acquire it around the pull.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly IServiceProvider _serviceProvider;
    private readonly ISyncApiClient _apiClient;
    private readonly ILogger<CashierSyncService> _logger;

    public CashierSyncService(
        IServiceProvider serviceProvider,
        ISyncApiClient apiClient,
        ILogger<CashierSyncService> logger)
    {
        _serviceProvider = serviceProvider;
        _apiClient = apiClient;
        _logger = logger;
    }

    public async Task HandleCashiersChangedAsync(CancellationToken ct = default)
    {
        // One gate serialises pulls with the clear step of FullPullAsync.
        await _gate.WaitAsync(ct);
        try
        {
            await PullCashiersAsync(ct);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task FullPullAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            // The context lives only for this scope; the pull below opens a separate one.
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            // Deletes every local row before anything is fetched, so if the pull after it fails
            // the table stays empty and the method throws at the end.
            db.Cashiers.RemoveRange(db.Cashiers);
            await db.SaveChangesAsync(ct);
            // An empty watermark makes ReadAsync return a null LastSync, so the following pull
            // asks for the whole roster rather than a delta.
            await ClearWatermarkAsync(ct);
            _logger.LogInformation("Cashier local table cleared for full pull");
            // Pulled inside the gate, so a HandleCashiersChangedAsync cannot pull from the cleared
            // watermark alongside it.
            await PullCashiersAsync(ct);
        }
        finally
        {
            _gate.Release();
        }

        // PullCashiersAsync logs and swallows its own errors, so the watermark is the only signal
        // left. It is set only by a successful save, and it stays empty after a failed pull, a
        // missing URL or a null delta.
        var (_, pulledAt) = await ReadAsync(ct);
        if (pulledAt is null)
            throw new InvalidOperationException("Cashier full pull did not complete");
    }

    // --- Watermark helpers (creates its own scope per call to avoid concurrency issues) ---

    private async Task<(string ApiUrl, DateTime? LastSync)> ReadAsync(CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var apiUrl = await settings.GetAsync("Sync.ApiUrl", null);
        var lastSyncStr = await settings.GetAsync("Cashiers.LastSync", null);
        DateTime? lastSync = null;
        // An unparsable watermark is treated like none, which gives a full pull.
        if (!string.IsNullOrWhiteSpace(lastSyncStr)
            && DateTime.TryParse(lastSyncStr, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind, out var parsed))
            lastSync = parsed;
        return (apiUrl, lastSync);
    }

    private async Task WriteWatermarkAsync(DateTime timestamp, CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        // The round-trip "O" format keeps DateTime.Kind, matching the RoundtripKind parse in
        // ReadAsync.
        await settings.SetAsync("Cashiers.LastSync", timestamp.ToString("O", System.Globalization.CultureInfo.InvariantCulture));
    }

    private async Task ClearWatermarkAsync(CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        // An empty string is read back by ReadAsync as a null LastSync.
        await settings.SetAsync("Cashiers.LastSync", "");
    }

    // --- Pull -----------------------------------------------------------------

    private async Task PullCashiersAsync(CancellationToken ct)
    {
        try
        {
            // Kept inside the try, so a settings failure is logged like any other pull error
            // rather than thrown to the caller.
            var (apiUrl, lastSync) = await ReadAsync(ct);
            // Returns without touching the watermark, so local data and the watermark stay as they
            // were.
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                _logger.LogWarning("Cashiers pull skipped: Sync.ApiUrl not configured");
                return;
            }

            var delta = await _apiClient.GetCashiersDeltaAsync(apiUrl, lastSync, ct);
            if (delta is null)
            {
                _logger.LogWarning("Cashiers delta pull failed");
                return;
            }

            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

            foreach (var dto in delta.Items)
            {
                // Matched by Id only, so a row that exists locally is updated in place, and any
                // other row is inserted with the server's Id.
                var existing = await db.Cashiers.FirstOrDefaultAsync(c => c.Id == dto.Id, ct);
                // An unknown or missing role string falls back to CashierRole.Cashier instead of
                // failing the whole pull.
                var role = Enum.TryParse<CashierRole>(dto.Role, out var r) ? r : CashierRole.Cashier;

                if (existing is null)
                {
                    db.Cashiers.Add(new Cashier
                    {
                        Id = dto.Id,
                        Name = dto.Name,
                        PinHash = dto.PinHash,
                        Role = role,
                        IsActive = dto.IsActive,
                        CreatedAt = dto.UpdatedAt,
                        UpdatedAt = dto.UpdatedAt
                    });
                }
                else
                {
                    // CreatedAt is left unchanged on updates; every other synced field is
                    // overwritten with the server's value.
                    existing.Name = dto.Name;
                    existing.PinHash = dto.PinHash;
                    existing.Role = role;
                    existing.IsActive = dto.IsActive;
                    existing.UpdatedAt = dto.UpdatedAt;
                }
            }

            await db.SaveChangesAsync(ct);
            // The watermark is written only after SaveChangesAsync succeeds; if saving throws, the
            // old watermark stays and the same delta is requested again next time.
            await WriteWatermarkAsync(delta.ServerTimestamp, ct);
            _logger.LogInformation("Cashiers delta pulled: {Count} items", delta.Items.Count);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Cashiers delta pull error");
        }
    }
}
