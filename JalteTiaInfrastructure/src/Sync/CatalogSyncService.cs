using System.Globalization;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Promotions.Commands;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Keeps the local categories, products and promotions in step with the server's delta feeds.
/// Each feed has its own watermark; one semaphore serializes the pulls on this instance.
/// </summary>
public class CatalogSyncService(
    IServiceProvider serviceProvider,
    ISyncApiClient apiClient,
    ILogger<CatalogSyncService> logger) : ICatalogSyncService
{
    /// <summary>Entity-type names the hub's CatalogChanged message carries.</summary>
    public const string Categories = "categories";
    public const string Products = "products";
    public const string Promotions = "promotions";

    private const string CategoriesWatermark = "Categories.LastSync";
    private const string ProductsWatermark = "Products.LastSync";
    private const string PromotionsWatermark = "Promotions.LastSync";

    private readonly IServiceProvider _serviceProvider = serviceProvider;
    private readonly ISyncApiClient _apiClient = apiClient;
    private readonly ILogger<CatalogSyncService> _logger = logger;
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Pulls the named feeds (case ignored); an empty list pulls all three. Categories go first
    /// so products find their category.
    /// </summary>
    public async Task HandleCatalogChangedAsync(string[] entityTypes, CancellationToken ct = default)
    {
        bool Wants(string type) => entityTypes.Length == 0
            || entityTypes.Any(t => string.Equals(t, type, StringComparison.OrdinalIgnoreCase));

        await _gate.WaitAsync(ct);
        try
        {
            if (Wants(Categories)) await PullCategoriesAsync(ct);
            if (Wants(Products)) await PullProductsAsync(ct);
            if (Wants(Promotions)) await PullPromotionsAsync(ct);
        }
        finally { _gate.Release(); }
    }

    public async Task FullPullAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            // Blank watermarks make every feed return everything. Rows are upserted rather than
            // cleared first, because sales, orders and stock movements refer to products.
            await WriteWatermarkAsync(CategoriesWatermark, null, ct);
            await WriteWatermarkAsync(ProductsWatermark, null, ct);
            await WriteWatermarkAsync(PromotionsWatermark, null, ct);
            await PullCategoriesAsync(ct);
            await PullProductsAsync(ct);
            await PullPromotionsAsync(ct);
        }
        finally { _gate.Release(); }
    }

    private async Task PullCategoriesAsync(CancellationToken ct)
    {
        var (apiUrl, lastSync) = await ReadAsync(CategoriesWatermark, ct);
        if (string.IsNullOrWhiteSpace(apiUrl)) return;

        var response = await _apiClient.GetCategoriesDeltaAsync(apiUrl, lastSync, ct);
        if (response == null)
        {
            _logger.LogWarning("Categories delta pull failed");
            return;
        }

        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        foreach (var dto in response.Items)
        {
            var local = await db.Categories.FirstOrDefaultAsync(c => c.Id == dto.Id, ct);
            if (local == null)
            {
                local = new Category { Id = dto.Id };
                db.Categories.Add(local);
            }
            local.Name = dto.Name;
            local.ParentId = dto.ParentId;
            local.SortOrder = dto.SortOrder;
            local.IsActive = dto.IsActive;
        }

        // The watermark moves only after the save, so a failed save fetches the same delta again.
        await db.SaveChangesAsync(ct);
        await WriteWatermarkAsync(CategoriesWatermark, response.ServerTimestamp, ct);
        _logger.LogInformation("Categories delta pulled: {Count} items", response.Items.Count);
    }

    private async Task PullProductsAsync(CancellationToken ct)
    {
        var (apiUrl, lastSync) = await ReadAsync(ProductsWatermark, ct);
        if (string.IsNullOrWhiteSpace(apiUrl)) return;

        var response = await _apiClient.GetProductsDeltaAsync(apiUrl, lastSync, ct);
        if (response == null)
        {
            _logger.LogWarning("Products delta pull failed");
            return;
        }

        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        foreach (var dto in response.Items)
        {
            var local = await db.Products.FirstOrDefaultAsync(p => p.Id == dto.Id, ct);
            if (local == null)
            {
                local = new Product { Id = dto.Id, CreatedAt = dto.UpdatedAt };
                db.Products.Add(local);
            }
            // Stock levels are not part of the catalog; they come from the store stock feed.
            local.Name = dto.Name;
            local.Barcode = dto.Barcode;
            local.Plu = dto.Plu;
            local.UnitPrice = dto.UnitPrice;
            local.TaxLabel = dto.TaxLabel;
            local.CategoryId = dto.CategoryId;
            local.Unit = dto.Unit;
            local.StockTracked = dto.StockTracked;
            local.IsActive = dto.IsActive;
            local.UpdatedAt = dto.UpdatedAt;
        }

        await db.SaveChangesAsync(ct);
        await WriteWatermarkAsync(ProductsWatermark, response.ServerTimestamp, ct);
        _logger.LogInformation("Products delta pulled: {Count} items", response.Items.Count);
    }

    private async Task PullPromotionsAsync(CancellationToken ct)
    {
        var (apiUrl, lastSync) = await ReadAsync(PromotionsWatermark, ct);
        if (string.IsNullOrWhiteSpace(apiUrl)) return;

        var response = await _apiClient.GetPromotionsDeltaAsync(apiUrl, lastSync, ct);
        if (response == null)
        {
            _logger.LogWarning("Promotions delta pull failed");
            return;
        }

        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        foreach (var dto in response.Items)
        {
            var local = await db.Promotions.Include(p => p.Conditions).FirstOrDefaultAsync(p => p.Id == dto.Id, ct);
            if (local == null)
            {
                local = new Promotion { Id = dto.Id };
                db.Promotions.Add(local);
            }
            local.Name = dto.Name;
            // An unknown type string keeps the current value rather than failing the pull.
            if (Enum.TryParse<PromotionType>(dto.Type, true, out var type)) local.Type = type;
            local.Value = dto.Value;
            local.ValidFrom = dto.ValidFrom;
            local.ValidTo = dto.ValidTo;
            local.IsActive = dto.IsActive;

            // Conditions are replaced wholesale by the incoming set.
            db.PromotionConditions.RemoveRange(local.Conditions);
            // Stored as the promotions page stores them: same target-type rule, nulls kept.
            local.Conditions = dto.Conditions.Select(c => new PromotionConditionInput(
                Enum.TryParse<PromotionConditionType>(c.ConditionType, true, out var kind) ? kind : default,
                c.TargetId, c.MinQuantity, c.FreeQuantity, c.MinCartTotal).ToCondition()).ToList();
        }

        await db.SaveChangesAsync(ct);
        await WriteWatermarkAsync(PromotionsWatermark, response.ServerTimestamp, ct);
        _logger.LogInformation("Promotions delta pulled: {Count} items", response.Items.Count);
    }

    private async Task<(string? ApiUrl, DateTime? LastSync)> ReadAsync(string watermarkKey, CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var apiUrl = await settings.GetAsync("Sync.ApiUrl");
        var raw = await settings.GetAsync(watermarkKey);
        DateTime? lastSync = null;
        if (!string.IsNullOrWhiteSpace(raw) &&
            DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
            lastSync = parsed;
        return (apiUrl, lastSync);
    }

    /// <summary>A null timestamp blanks the watermark.</summary>
    private async Task WriteWatermarkAsync(string key, DateTime? timestamp, CancellationToken ct)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        await settings.SetAsync(key, timestamp?.ToString("O", CultureInfo.InvariantCulture) ?? "");
    }
}
