using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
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
    private CancellationTokenSource? _cts;
    private Task? _loop;

    public StockBatchUploader(
        IServiceProvider serviceProvider,
        ILogger<StockBatchUploader> logger)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    public Task StartAsync()
    {
        // A second start while the loop is still running is ignored.
        if (_loop != null && !_loop.IsCompleted)
        {
            return Task.CompletedTask;
        }

        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _loop = Task.Run(() => RunLoopAsync(token), token);
        return Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        if (_cts == null)
        {
            return;
        }

        _cts.Cancel();
        try
        {
            if (_loop != null)
            {
                await _loop.ConfigureAwait(false);
            }
        }
        catch
        {
        }

        _cts.Dispose();
        _cts = null;
        _loop = null;
    }

    private async Task RunLoopAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await TickAsync(stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                // Unsynced rows stay unstamped and are retried on the next tick.
                _logger.LogWarning(ex, "Stock batch upload tick failed");
            }

            try
            {
                await Task.Delay(TickInterval, stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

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
