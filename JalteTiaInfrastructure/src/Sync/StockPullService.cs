using System.Globalization;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Pulls the store's stock levels from the server's delta feed (watermark "StoreStock.LastSync")
/// into the StoreStockSnapshots mirror and the matching products' stock fields, since the Host
/// counts the sales of every device in the store.
/// </summary>
public class StockPullService
{
    private const string WatermarkKey = "StoreStock.LastSync";

    private readonly IServiceProvider _serviceProvider;
    private readonly ISyncApiClient _apiClient;
    private readonly ILogger<StockPullService> _logger;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public StockPullService(
        IServiceProvider serviceProvider,
        ISyncApiClient apiClient,
        ILogger<StockPullService> logger)
    {
        _serviceProvider = serviceProvider;
        _apiClient = apiClient;
        _logger = logger;
    }

    /// <summary>False when no server URL is set or the pull failed.</summary>
    public async Task<bool> PullAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

            var apiUrl = await settings.GetAsync("Sync.ApiUrl");
            if (string.IsNullOrWhiteSpace(apiUrl)) return false;

            var raw = await settings.GetAsync(WatermarkKey);
            DateTime? lastSync = null;
            if (!string.IsNullOrWhiteSpace(raw) &&
                DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
                lastSync = parsed;

            var response = await _apiClient.GetStoreStockDeltaAsync(apiUrl, lastSync, ct);
            if (response == null)
            {
                _logger.LogWarning("Store stock delta pull failed");
                return false;
            }

            foreach (var item in response.Items)
            {
                var snapshot = await db.StoreStockSnapshots.FirstOrDefaultAsync(s => s.ProductId == item.ProductId, ct);
                if (snapshot == null)
                {
                    snapshot = new StoreStockSnapshot { ProductId = item.ProductId };
                    db.StoreStockSnapshots.Add(snapshot);
                }
                snapshot.CurrentStock = item.CurrentStock;
                snapshot.MinStockLevel = item.MinStockLevel;
                snapshot.UpdatedAt = item.UpdatedAt;

                // A product not in the local catalog yet keeps only the snapshot row.
                var product = await db.Products.FirstOrDefaultAsync(p => p.Id == item.ProductId, ct);
                if (product != null)
                {
                    product.CurrentStock = item.CurrentStock;
                    product.MinStockLevel = item.MinStockLevel;
                }
            }

            // The watermark moves only after the save, so a failed save fetches the same delta again.
            await db.SaveChangesAsync(ct);
            await settings.SetAsync(WatermarkKey, response.ServerTimestamp.ToString("O", CultureInfo.InvariantCulture));
            _logger.LogInformation("Store stock delta pulled: {Count} items", response.Items.Count);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }
}
