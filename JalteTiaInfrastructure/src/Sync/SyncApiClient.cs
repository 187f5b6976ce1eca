using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using JalteTia.Application.Sync;
using JalteTia.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// HTTP client of the back office ("Host") REST API. Every call takes the base URL (the
/// "Sync.ApiUrl" setting, or "POS.AgentUrl" for a hybrid customer push) and appends one of the
/// paths below. Bodies are JSON in camelCase with enums as strings; the device certificate is
/// presented as the TLS client certificate.
///
/// Failure behaviour follows the callers: pushes and the people/catalog/stock deltas return null
/// on any failure (callers test for null and queue or retry); the hotel and restaurant deltas,
/// GetMe, the property kind and the store snapshot throw (callers log); the housekeeping and
/// table-status pushes throw HttpRequestException when the Host cannot be reached and return the
/// Host's PushResponseDto (HTTP 200 or 409) when it answers.
/// </summary>
public sealed class SyncApiClient : ISyncApiClient, IDisposable
{
    // ── REST paths, relative to the base URL ─────────────────────────────────
    // Deltas take "?since=" (ISO-8601 round-trip); a missing since means "everything".
    public const string ActivatePath = "/api/sync/devices/activate";                  // POST SyncActivateRequest -> SyncActivateResult
    public const string MePath = "/api/sync/devices/me";                              // GET -> SyncDeviceProfile
    public const string StatusPath = "/api/sync/devices/status";                      // GET -> SyncDeviceProfile; 401/403 unauthorized, 410 revoked
    public const string ProductsPath = "/api/sync/products";                          // GET ?since -> SyncProductsDeltaResponse
    public const string CategoriesPath = "/api/sync/categories";                      // GET ?since -> SyncCategoriesDeltaResponse
    public const string PromotionsPath = "/api/sync/promotions";                      // GET ?since -> SyncPromotionsDeltaResponse
    public const string CashiersPath = "/api/sync/cashiers";                          // GET ?since -> SyncCashiersDeltaResponse
    public const string CustomersPath = "/api/sync/customers";                        // GET ?since -> SyncCustomersDeltaResponse; POST SyncPushCustomerRequest -> SyncPushCustomerResponse
    public const string SuppliersPath = "/api/sync/suppliers";                        // GET ?since -> SyncSuppliersDeltaResponse
    public const string InvoicesPath = "/api/sync/invoices";                          // POST SyncInvoicePushDto -> SyncInvoicePushResponse
    public const string InvoiceBatchPath = "/api/sync/invoices/batch";                // POST List<SyncInvoicePushDto> -> SyncInvoiceBatchResponse
    public const string ShiftsPath = "/api/sync/shifts";                              // POST SyncShiftPushDto -> SyncShiftPushResponse
    public const string AuditBatchPath = "/api/sync/audit/batch";                     // POST List<SyncAuditEntryDto> -> SyncAuditBatchResponse
    public const string StockMovementsPath = "/api/sync/stock/movements";             // POST SyncStockMovementPushDto -> SyncStockMovementPushResponse
    public const string StockMovementBatchPath = "/api/sync/stock/movements/batch";   // POST List<SyncStockMovementPushDto> -> SyncStockBatchResponse
    public const string StockTakesPath = "/api/sync/stock/stocktakes";                // POST SyncStockTakeCommand -> SyncStockBatchResponse
    public const string StoreStockPath = "/api/sync/stock";                           // GET ?since -> SyncStoreStockDeltaResponse
    public const string BackupsPath = "/api/sync/backups";                            // POST multipart (file, notes) -> SyncBackupUploadResponse
    public const string PropertyKindPath = "/api/sync/store/property-kind";           // GET -> PropertyKind? (a JSON string or null; 204 = none)
    public const string StoreConfigPath = "/api/sync/store/config";                   // GET -> StoreConfigSnapshotDto (404/204 = none)
    public const string BootstrapMetadataPath = "/api/sync/bootstrap/metadata";       // GET -> SyncBootstrapMetadataResponse
    public const string HotelFloorsPath = "/api/sync/hotel/floors";                   // GET ?since -> SyncResponseEnvelope<List<HotelFloorSyncDto>>
    public const string HotelRoomsPath = "/api/sync/hotel/rooms";                     // GET ?since -> SyncResponseEnvelope<List<RoomSyncDto>>
    public const string HotelCatalogsPath = "/api/sync/hotel/catalogs";               // GET -> SyncResponseEnvelope<HotelCatalogsSyncDto>
    public const string HousekeepingPath = "/api/sync/hotel/housekeeping";            // POST HousekeepingPushDto -> PushResponseDto
    public const string StaysPath = "/api/sync/hotel/stays";                          // POST SyncStayPushDto -> SyncStayPushResponse; GET ?storeId&since -> SyncStaysDeltaResponse
    public const string RateOverridesPath = "/api/sync/hotel/rate-overrides";         // GET ?since -> SyncRoomRateOverridesDeltaResponse
    public const string RestaurantFloorsPath = "/api/sync/restaurant/floors";         // GET ?since -> SyncResponseEnvelope<List<RestaurantFloorSyncDto>>
    public const string RestaurantTablesPath = "/api/sync/restaurant/tables";         // GET ?since -> SyncResponseEnvelope<List<RestaurantTableSyncDto>>
    public const string TableStatusPath = "/api/sync/restaurant/table-status";        // POST TableStatusPushDto -> PushResponseDto

    /// <summary>Wire format shared with the hub client: web defaults (camelCase) and enums as strings.</summary>
    public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly ISyncCertificateService _certificates;
    private readonly ILogger<SyncApiClient> _logger;
    private readonly Lazy<HttpClient> _http;

    public SyncApiClient(ISyncCertificateService certificates, ILogger<SyncApiClient> logger)
    {
        _certificates = certificates;
        _logger = logger;
        // Built on first use, so the certificate file is only created once sync is actually used.
        _http = new Lazy<HttpClient>(CreateHttpClient);
    }

    private HttpClient CreateHttpClient()
    {
        var handler = new SocketsHttpHandler
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
        };
        handler.SslOptions.ClientCertificates = new X509CertificateCollection { _certificates.LoadForTransport() };
        return new HttpClient(handler);
    }

    public void Dispose()
    {
        if (_http.IsValueCreated) _http.Value.Dispose();
    }

    // ── Device ────────────────────────────────────────────────────────────────

    public async Task<SyncActivateResult> ActivateAsync(string baseUrl, SyncActivateRequest request, CancellationToken ct = default)
    {
        try
        {
            using var response = await _http.Value.PostAsJsonAsync(Url(baseUrl, ActivatePath), request, JsonOptions, ct);
            if (response.IsSuccessStatusCode)
                return (await response.Content.ReadFromJsonAsync<SyncActivateResult>(JsonOptions, ct))!;

            // A refusal may come as a SyncActivateResult or as plain text.
            var text = await response.Content.ReadAsStringAsync(ct);
            SyncActivateResult? refused = null;
            try { refused = JsonSerializer.Deserialize<SyncActivateResult>(text, JsonOptions); }
            catch (JsonException) { }
            return refused is { Success: false }
                ? refused
                : new SyncActivateResult(false, string.IsNullOrWhiteSpace(text) ? $"HTTP {(int)response.StatusCode}" : text, null);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Sync activation failed");
            return new SyncActivateResult(false, ex.Message, null);
        }
    }

    public Task<SyncDeviceProfile> GetMeAsync(string baseUrl, CancellationToken ct = default) =>
        GetAsync<SyncDeviceProfile>(baseUrl, MePath, ct);

    public async Task<SyncStatusCheckResult> GetStatusAsync(string baseUrl, CancellationToken ct = default)
    {
        try
        {
            using var response = await _http.Value.GetAsync(Url(baseUrl, StatusPath), ct);
            if (response.StatusCode == HttpStatusCode.Gone)
                return new SyncStatusCheckResult(SyncStatusCheckOutcome.Revoked, null, "The back office no longer knows this device.");
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                return new SyncStatusCheckResult(SyncStatusCheckOutcome.Unauthorized, null, $"The back office refused this device (HTTP {(int)response.StatusCode}).");
            if (!response.IsSuccessStatusCode)
                return new SyncStatusCheckResult(SyncStatusCheckOutcome.Failed, null, $"HTTP {(int)response.StatusCode}");

            var profile = await response.Content.ReadFromJsonAsync<SyncDeviceProfile>(JsonOptions, ct);
            return new SyncStatusCheckResult(SyncStatusCheckOutcome.Registered, profile, null);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex)
        {
            return new SyncStatusCheckResult(SyncStatusCheckOutcome.Failed, null, ex.Message);
        }
    }

    // ── Catalog, people, suppliers (null on failure) ─────────────────────────

    public Task<SyncProductsDeltaResponse> GetProductsDeltaAsync(string baseUrl, DateTime? updatedSince, CancellationToken ct = default) =>
        OrNullAsync(() => GetAsync<SyncProductsDeltaResponse>(baseUrl, ProductsPath + Since(updatedSince), ct), "products delta", ct)!;

    public Task<SyncCategoriesDeltaResponse> GetCategoriesDeltaAsync(string baseUrl, DateTime? updatedSince, CancellationToken ct = default) =>
        OrNullAsync(() => GetAsync<SyncCategoriesDeltaResponse>(baseUrl, CategoriesPath + Since(updatedSince), ct), "categories delta", ct)!;

    public Task<SyncPromotionsDeltaResponse> GetPromotionsDeltaAsync(string baseUrl, DateTime? updatedSince, CancellationToken ct = default) =>
        OrNullAsync(() => GetAsync<SyncPromotionsDeltaResponse>(baseUrl, PromotionsPath + Since(updatedSince), ct), "promotions delta", ct)!;

    public Task<SyncCashiersDeltaResponse> GetCashiersDeltaAsync(string baseUrl, DateTime? updatedSince, CancellationToken ct = default) =>
        OrNullAsync(() => GetAsync<SyncCashiersDeltaResponse>(baseUrl, CashiersPath + Since(updatedSince), ct), "cashiers delta", ct)!;

    public Task<SyncCustomersDeltaResponse> GetCustomersDeltaAsync(string baseUrl, DateTime? updatedSince, CancellationToken ct = default) =>
        OrNullAsync(() => GetAsync<SyncCustomersDeltaResponse>(baseUrl, CustomersPath + Since(updatedSince), ct), "customers delta", ct)!;

    public Task<SyncSuppliersDeltaResponse> GetSuppliersDeltaAsync(string baseUrl, DateTime? updatedSince, CancellationToken ct = default) =>
        OrNullAsync(() => GetAsync<SyncSuppliersDeltaResponse>(baseUrl, SuppliersPath + Since(updatedSince), ct), "suppliers delta", ct)!;

    public Task<SyncPushCustomerResponse> PushCustomerAsync(string baseUrl, SyncPushCustomerRequest request, CancellationToken ct = default) =>
        OrNullAsync(() => PostAsync<SyncPushCustomerRequest, SyncPushCustomerResponse>(baseUrl, CustomersPath, request, ct), "customer push", ct)!;

    // ── Sales, shifts, audit, stock (null on failure) ────────────────────────

    public Task<SyncInvoicePushResponse> PushInvoiceAsync(string baseUrl, SyncInvoicePushDto invoice, CancellationToken ct = default) =>
        OrNullAsync(() => PostAsync<SyncInvoicePushDto, SyncInvoicePushResponse>(baseUrl, InvoicesPath, invoice, ct), "invoice push", ct)!;

    public Task<SyncInvoiceBatchResponse> PushInvoiceBatchAsync(string baseUrl, List<SyncInvoicePushDto> invoices, CancellationToken ct = default) =>
        OrNullAsync(() => PostAsync<List<SyncInvoicePushDto>, SyncInvoiceBatchResponse>(baseUrl, InvoiceBatchPath, invoices, ct), "invoice batch push", ct)!;

    public Task<SyncShiftPushResponse> PushShiftAsync(string baseUrl, SyncShiftPushDto shift, CancellationToken ct = default) =>
        OrNullAsync(() => PostAsync<SyncShiftPushDto, SyncShiftPushResponse>(baseUrl, ShiftsPath, shift, ct), "shift push", ct)!;

    public Task<SyncAuditBatchResponse> PushAuditBatchAsync(string baseUrl, List<SyncAuditEntryDto> entries, CancellationToken ct = default) =>
        OrNullAsync(() => PostAsync<List<SyncAuditEntryDto>, SyncAuditBatchResponse>(baseUrl, AuditBatchPath, entries, ct), "audit batch push", ct)!;

    public Task<SyncStockMovementPushResponse> PushStockMovementAsync(string baseUrl, SyncStockMovementPushDto movement, CancellationToken ct = default) =>
        OrNullAsync(() => PostAsync<SyncStockMovementPushDto, SyncStockMovementPushResponse>(baseUrl, StockMovementsPath, movement, ct), "stock movement push", ct)!;

    public Task<SyncStockBatchResponse> PushStockMovementBatchAsync(string baseUrl, List<SyncStockMovementPushDto> movements, CancellationToken ct = default) =>
        OrNullAsync(() => PostAsync<List<SyncStockMovementPushDto>, SyncStockBatchResponse>(baseUrl, StockMovementBatchPath, movements, ct), "stock movement batch push", ct)!;

    public Task<SyncStockBatchResponse> CompleteStockTakeAsync(string baseUrl, SyncStockTakeCommand command, CancellationToken ct = default) =>
        OrNullAsync(() => PostAsync<SyncStockTakeCommand, SyncStockBatchResponse>(baseUrl, StockTakesPath, command, ct), "stock take", ct)!;

    public Task<SyncStoreStockDeltaResponse> GetStoreStockDeltaAsync(string baseUrl, DateTime? updatedSince, CancellationToken ct = default) =>
        OrNullAsync(() => GetAsync<SyncStoreStockDeltaResponse>(baseUrl, StoreStockPath + Since(updatedSince), ct), "store stock delta", ct)!;

    public Task<SyncBackupUploadResponse> UploadBackupAsync(string baseUrl, string filePath, string fileName, string? notes, CancellationToken ct = default) =>
        OrNullAsync(async () =>
        {
            using var content = new MultipartFormDataContent();
            await using var file = File.OpenRead(filePath);
            content.Add(new StreamContent(file), "file", fileName);
            if (notes != null) content.Add(new StringContent(notes), "notes");
            using var response = await _http.Value.PostAsync(Url(baseUrl, BackupsPath), content, ct);
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<SyncBackupUploadResponse>(JsonOptions, ct))!;
        }, "backup upload", ct)!;

    // ── Store configuration (throws on failure) ───────────────────────────────

    public async Task<PropertyKind?> GetPropertyKindAsync(string baseUrl, CancellationToken ct = default)
    {
        using var response = await _http.Value.GetAsync(Url(baseUrl, PropertyKindPath), ct);
        response.EnsureSuccessStatusCode();
        if (response.StatusCode == HttpStatusCode.NoContent) return null;
        return await response.Content.ReadFromJsonAsync<PropertyKind?>(JsonOptions, ct);
    }

    public async Task<StoreConfigSnapshotDto?> GetStoreConfigSnapshotAsync(string baseUrl, CancellationToken ct = default)
    {
        using var response = await _http.Value.GetAsync(Url(baseUrl, StoreConfigPath), ct);
        if (response.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.NoContent) return null;
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<StoreConfigSnapshotDto>(JsonOptions, ct);
    }

    public Task<SyncBootstrapMetadataResponse?> GetBootstrapMetadataAsync(string baseUrl, CancellationToken ct = default) =>
        OrNullAsync(() => GetAsync<SyncBootstrapMetadataResponse>(baseUrl, BootstrapMetadataPath, ct), "bootstrap metadata", ct);

    // ── Hotel and restaurant (deltas throw; the caller logs) ─────────────────

    public Task<SyncResponseEnvelope<IReadOnlyList<HotelFloorSyncDto>>> GetFloorsDeltaAsync(string baseUrl, DateTime since, CancellationToken ct = default) =>
        GetAsync<SyncResponseEnvelope<IReadOnlyList<HotelFloorSyncDto>>>(baseUrl, HotelFloorsPath + Since(since), ct);

    public Task<SyncResponseEnvelope<IReadOnlyList<RoomSyncDto>>> GetRoomsDeltaAsync(string baseUrl, DateTime since, CancellationToken ct = default) =>
        GetAsync<SyncResponseEnvelope<IReadOnlyList<RoomSyncDto>>>(baseUrl, HotelRoomsPath + Since(since), ct);

    public Task<SyncResponseEnvelope<HotelCatalogsSyncDto>> GetHotelCatalogsAsync(string baseUrl, CancellationToken ct = default) =>
        GetAsync<SyncResponseEnvelope<HotelCatalogsSyncDto>>(baseUrl, HotelCatalogsPath, ct);

    public Task<SyncResponseEnvelope<IReadOnlyList<RestaurantFloorSyncDto>>> GetRestaurantFloorsDeltaAsync(string baseUrl, DateTime since, CancellationToken ct = default) =>
        GetAsync<SyncResponseEnvelope<IReadOnlyList<RestaurantFloorSyncDto>>>(baseUrl, RestaurantFloorsPath + Since(since), ct);

    public Task<SyncResponseEnvelope<IReadOnlyList<RestaurantTableSyncDto>>> GetRestaurantTablesDeltaAsync(string baseUrl, DateTime since, CancellationToken ct = default) =>
        GetAsync<SyncResponseEnvelope<IReadOnlyList<RestaurantTableSyncDto>>>(baseUrl, RestaurantTablesPath + Since(since), ct);

    public Task<PushResponseDto> PushHousekeepingAsync(string baseUrl, HousekeepingPushDto dto, CancellationToken ct = default) =>
        PushStatusAsync(baseUrl, HousekeepingPath, dto, ct);

    public Task<PushResponseDto> PushTableStatusAsync(string baseUrl, TableStatusPushDto dto, CancellationToken ct = default) =>
        PushStatusAsync(baseUrl, TableStatusPath, dto, ct);

    public Task<SyncStayPushResponse> PushStayAsync(string baseUrl, SyncStayPushDto stay, CancellationToken ct = default) =>
        OrNullAsync(() => PostAsync<SyncStayPushDto, SyncStayPushResponse>(baseUrl, StaysPath, stay, ct), "stay push", ct)!;

    public Task<SyncStaysDeltaResponse> GetStaysDeltaAsync(string baseUrl, int storeId, DateTime since, CancellationToken ct = default) =>
        OrNullAsync(() => GetAsync<SyncStaysDeltaResponse>(
            baseUrl, $"{StaysPath}?storeId={storeId}&since={Iso(since)}", ct), "stays delta", ct)!;

    public Task<SyncRoomRateOverridesDeltaResponse> GetRoomRateOverridesDeltaAsync(string baseUrl, DateTime? since, CancellationToken ct = default) =>
        GetAsync<SyncRoomRateOverridesDeltaResponse>(baseUrl, RateOverridesPath + Since(since), ct);

    // ── Plumbing ─────────────────────────────────────────────────────────────

    private static string Url(string baseUrl, string pathAndQuery) => baseUrl.TrimEnd('/') + pathAndQuery;

    private static string Iso(DateTime value) =>
        Uri.EscapeDataString(value.ToString("O", CultureInfo.InvariantCulture));

    private static string Since(DateTime? since) => since is null ? string.Empty : "?since=" + Iso(since.Value);

    private async Task<T> GetAsync<T>(string baseUrl, string pathAndQuery, CancellationToken ct)
    {
        using var response = await _http.Value.GetAsync(Url(baseUrl, pathAndQuery), ct);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<T>(JsonOptions, ct))!;
    }

    private async Task<TResponse> PostAsync<TRequest, TResponse>(string baseUrl, string path, TRequest body, CancellationToken ct)
    {
        using var response = await _http.Value.PostAsJsonAsync(Url(baseUrl, path), body, JsonOptions, ct);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<TResponse>(JsonOptions, ct))!;
    }

    /// <summary>
    /// A reply of 200 or 409 carries the Host's verdict; anything that keeps the verdict from
    /// arriving (no connection, a timeout, another status) is an HttpRequestException, which the
    /// push services treat as "queue and retry".
    /// </summary>
    private async Task<PushResponseDto> PushStatusAsync<TRequest>(string baseUrl, string path, TRequest body, CancellationToken ct)
    {
        try
        {
            using var response = await _http.Value.PostAsJsonAsync(Url(baseUrl, path), body, JsonOptions, ct);
            if (response.StatusCode != HttpStatusCode.Conflict) response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<PushResponseDto>(JsonOptions, ct))!;
        }
        catch (OperationCanceledException ex) when (!ct.IsCancellationRequested)
        {
            throw new HttpRequestException("The back office did not answer in time.", ex);
        }
    }

    private async Task<T?> OrNullAsync<T>(Func<Task<T>> call, string what, CancellationToken ct) where T : class
    {
        try
        {
            return await call();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Sync API {What} failed", what);
            return null;
        }
    }
}
