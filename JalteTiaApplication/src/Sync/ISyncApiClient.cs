/*
 * Declares one call per Host sync endpoint, each taking the Host base address as its first
 * argument so no address is fixed in the client. Reads are either delta pulls filtered by a
 * timestamp, one-shot snapshot reads, or identity checks for the device. Writes push single
 * records or batches. Hotel and restaurant reads return a shared generic envelope, while the other
 * calls return their own response types.
 */
using System.Collections.Generic;
using JalteTia.Domain.Enums;
namespace JalteTia.Application.Sync;

/// <summary>
/// Typed HTTP client for the Sync API endpoints. The runtime baseUrl is
/// supplied per call.
/// </summary>
public interface ISyncApiClient
{
    Task<SyncActivateResult> ActivateAsync(
        string baseUrl,
        SyncActivateRequest request,
        CancellationToken ct = default);

    Task<SyncDeviceProfile> GetMeAsync(string baseUrl, CancellationToken ct = default);

    Task<SyncStatusCheckResult> GetStatusAsync(string baseUrl, CancellationToken ct = default);

    /// <summary>
    /// Catalog, promotion, cashier, customer and supplier pulls take a nullable timestamp, while
    /// the floor, room and table pulls take a non-nullable one, so callers of those must always
    /// supply a point in time.
    /// </summary>
    Task<SyncProductsDeltaResponse> GetProductsDeltaAsync(
        string baseUrl,
        DateTime? updatedSince,
        CancellationToken ct = default);

    Task<SyncCategoriesDeltaResponse> GetCategoriesDeltaAsync(
        string baseUrl,
        DateTime? updatedSince,
        CancellationToken ct = default);

    Task<SyncPromotionsDeltaResponse> GetPromotionsDeltaAsync(
        string baseUrl,
        DateTime? updatedSince,
        CancellationToken ct = default);

    Task<SyncCashiersDeltaResponse> GetCashiersDeltaAsync(
        string baseUrl,
        DateTime? updatedSince,
        CancellationToken ct = default);

    Task<SyncCustomersDeltaResponse> GetCustomersDeltaAsync(
        string baseUrl,
        DateTime? updatedSince,
        CancellationToken ct = default);

    Task<SyncSuppliersDeltaResponse> GetSuppliersDeltaAsync(
        string baseUrl,
        DateTime? updatedSince,
        CancellationToken ct = default);

    Task<SyncPushCustomerResponse> PushCustomerAsync(
        string baseUrl,
        SyncPushCustomerRequest request,
        CancellationToken ct = default);

    Task<SyncInvoicePushResponse> PushInvoiceAsync(
        string baseUrl,
        SyncInvoicePushDto invoice,
        CancellationToken ct = default);

    /// <summary>
    /// Batch pushes take a List of the same DTO that the single push uses, so one item type serves
    /// both the single and the batch endpoint.
    /// </summary>
    Task<SyncInvoiceBatchResponse> PushInvoiceBatchAsync(
        string baseUrl,
        List<SyncInvoicePushDto> invoices,
        CancellationToken ct = default);

    Task<SyncShiftPushResponse> PushShiftAsync(
        string baseUrl,
        SyncShiftPushDto shift,
        CancellationToken ct = default);

    Task<SyncAuditBatchResponse> PushAuditBatchAsync(
        string baseUrl,
        List<SyncAuditEntryDto> entries,
        CancellationToken ct = default);

    Task<SyncStockMovementPushResponse> PushStockMovementAsync(
        string baseUrl,
        SyncStockMovementPushDto movement,
        CancellationToken ct = default);

    Task<SyncStockBatchResponse> PushStockMovementBatchAsync(
        string baseUrl,
        List<SyncStockMovementPushDto> movements,
        CancellationToken ct = default);

    /// <summary>
    /// Completing a stock take returns the same response type as the stock movement batch push.
    /// </summary>
    Task<SyncStockBatchResponse> CompleteStockTakeAsync(
        string baseUrl,
        SyncStockTakeCommand command,
        CancellationToken ct = default);

    Task<SyncStoreStockDeltaResponse> GetStoreStockDeltaAsync(
        string baseUrl,
        DateTime? updatedSince,
        CancellationToken ct = default);

    /// <summary>
    /// Takes the local path to read from and, separately, the file name to send, plus optional
    /// notes.
    /// </summary>
    Task<SyncBackupUploadResponse> UploadBackupAsync(
        string baseUrl,
        string filePath,
        string fileName,
        string? notes,
        CancellationToken ct = default);

    /// <summary>
    /// Property kind, store config snapshot and bootstrap metadata come back nullable, so callers
    /// must handle a null result.
    /// </summary>
    Task<PropertyKind?> GetPropertyKindAsync(
        string baseUrl,
        CancellationToken ct = default);

    Task<SyncResponseEnvelope<IReadOnlyList<HotelFloorSyncDto>>> GetFloorsDeltaAsync(
        string baseUrl,
        DateTime since,
        CancellationToken ct = default);

    Task<SyncResponseEnvelope<IReadOnlyList<RoomSyncDto>>> GetRoomsDeltaAsync(
        string baseUrl,
        DateTime since,
        CancellationToken ct = default);

    /// <summary>
    /// Hotel catalogs take no timestamp, unlike the floor and room pulls.
    /// </summary>
    Task<SyncResponseEnvelope<HotelCatalogsSyncDto>> GetHotelCatalogsAsync(
        string baseUrl,
        CancellationToken ct = default);

    Task<SyncResponseEnvelope<IReadOnlyList<RestaurantFloorSyncDto>>> GetRestaurantFloorsDeltaAsync(
        string baseUrl,
        DateTime since,
        CancellationToken ct = default);

    Task<SyncResponseEnvelope<IReadOnlyList<RestaurantTableSyncDto>>> GetRestaurantTablesDeltaAsync(
        string baseUrl,
        DateTime since,
        CancellationToken ct = default);

    Task<StoreConfigSnapshotDto?> GetStoreConfigSnapshotAsync(
        string baseUrl,
        CancellationToken ct = default);

    Task<SyncBootstrapMetadataResponse?> GetBootstrapMetadataAsync(
        string baseUrl,
        CancellationToken ct = default);

    /// <summary>
    /// Housekeeping and table status pushes both return PushResponseDto, so one way of handling the
    /// result fits both.
    /// </summary>
    Task<PushResponseDto> PushHousekeepingAsync(
        string baseUrl,
        HousekeepingPushDto dto,
        CancellationToken ct = default);

    Task<PushResponseDto> PushTableStatusAsync(
        string baseUrl,
        TableStatusPushDto dto,
        CancellationToken ct = default);

    Task<SyncStayPushResponse> PushStayAsync(
        string baseUrl,
        SyncStayPushDto stay,
        CancellationToken ct = default);

    /// <summary>
    /// Stay pulls are also scoped by a store id and need a non-nullable timestamp.
    /// </summary>
    Task<SyncStaysDeltaResponse> GetStaysDeltaAsync(
        string baseUrl,
        int storeId,
        DateTime since,
        CancellationToken ct = default);

    /// <summary>
    /// Room rate override pulls take a nullable timestamp, unlike the stay pull just above.
    /// </summary>
    Task<SyncRoomRateOverridesDeltaResponse> GetRoomRateOverridesDeltaAsync(
        string baseUrl,
        DateTime? since,
        CancellationToken ct = default);
}
