using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Infrastructure.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Pushes local stock movements that have no sync timestamp to the cloud in batches, oldest
/// first, and stamps them as synced once a push is acknowledged. This covers the movements no
/// single push sends (sales, refunds, goods received, stock takes) and any single push that
/// failed; the server recognises a movement sent twice by its ClientMovementId.
/// </summary>
public class StockBatchUploader
{
    /// <summary>
    /// At most this many rows are sent per pass, so a large backlog drains over several
    /// thirty-second ticks.
    /// </summary>
    private const int BatchSize = 200;
    private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(30);

    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<StockBatchUploader> _logger;
    private readonly PeriodicLoop _loop;

    public StockBatchUploader(
        IServiceProvider serviceProvider,
        ILogger<StockBatchUploader> logger)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
        // A failed tick is logged; unsynced rows stay unstamped and are retried on the next tick.
        _loop = new PeriodicLoop(TickInterval, TickAsync, logger, "Stock batch upload tick");
    }

    public Task StartAsync() => _loop.StartAsync();

    public Task StopAsync() => _loop.StopAsync();

    /// <summary>
    /// Single stock-batch drain pass; the background loop calls this every
    /// <see cref="TickInterval"/>.
    /// </summary>
    public async Task TickAsync(CancellationToken ct = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var sp = scope.ServiceProvider;
        var db = sp.GetRequiredService<IJalteTiaDbContext>();
        var settings = sp.GetRequiredService<ISettingsService>();
        var apiClient = sp.GetRequiredService<ISyncApiClient>();

        var enabled = string.Equals(
            await settings.GetAsync("Sync.Enabled", "false") ?? "false",
            "true",
            StringComparison.OrdinalIgnoreCase);
        if (!enabled) return;
        var url = await settings.GetAsync("Sync.ApiUrl");
        if (string.IsNullOrWhiteSpace(url)) return;

        var pending = await db.StockMovements
            .Where(m => m.SyncedAt == null)
            .OrderBy(m => m.Id)
            .Take(BatchSize)
            .ToListAsync(ct);

        if (pending.Count == 0) return;

        var batch = new List<SyncStockMovementPushDto>();
        foreach (var movement in pending)
        {
            var dto = await StockSyncService.BuildDtoAsync(db, movement, ct);
            if (dto != null) batch.Add(dto);
        }

        var response = await apiClient.PushStockMovementBatchAsync(url, batch, ct);

        // A null response counts as a failed push; the rows go out again in the next batch.
        if (response is null)
        {
            _logger.LogWarning("Stock batch of {Count} movements failed to push", pending.Count);
            return;
        }

        // Every sent row is stamped, including those the server reports as duplicate or
        // rejected, so they are not sent again.
        var now = DateTime.UtcNow;
        foreach (var row in pending)
        {
            row.SyncedAt = now;
        }
        await db.SaveChangesAsync(ct);

        _logger.LogInformation(
            "Stock batch pushed: {Accepted} accepted, {Duplicates} duplicates, {Rejected} rejected",
            response.Accepted, response.Duplicates, response.Rejected);
    }
}
