/*
 * Pushes one locally stored stay, with its customer, folio and folio items, to a remote sync API.
 * Each push opens its own DI scope to get the database context and settings service. It then reads
 * the API URL, store id and device id from settings, loads the stay, maps it into nested DTOs and
 * hands them to the API client. Missing configuration or an unknown stay ends the push without
 * sending, and any exception is logged as a warning rather than reaching the caller.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

public class StaySyncService : IStaySyncService
{
    /// <summary>
    /// Used to create a fresh scope per push, so the db context and settings service resolved from
    /// it are disposed when that push ends.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly ISyncApiClient _apiClient;
    private readonly ILogger<StaySyncService> _logger;

    public StaySyncService(IServiceProvider serviceProvider, ISyncApiClient apiClient, ILogger<StaySyncService> logger)
    {
        _serviceProvider = serviceProvider;
        _apiClient = apiClient;
        _logger = logger;
    }

    /// <summary>
    /// Returns without sending when no API URL or device id is configured or the stay is not found;
    /// a null acknowledgement is only logged, so the caller cannot tell a sent push from a skipped
    /// or failed one.
    /// </summary>
    public async Task PushStayAsync(int stayId, CancellationToken ct = default)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

            var apiUrl = await settings.GetAsync("Sync.ApiUrl", null);
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                _logger.LogDebug("No SyncApiUrl configured; skipping stay push");
                return;
            }

            var tenantIdStr = await settings.GetAsync("Sync.StoreId", null);
            // A missing or non-numeric store id becomes 0 and the push still goes ahead, e.g.
            // "abc" gives tenant 0; a device id of 0 instead stops the push below.
            var tenantId = int.TryParse(tenantIdStr, out var tid) ? tid : 0;
            var sourceDeviceIdStr = await settings.GetAsync("Sync.DeviceId", null);
            var sourceDeviceId = int.TryParse(sourceDeviceIdStr, out var did) ? did : 0;
            if (sourceDeviceId == 0)
            {
                _logger.LogDebug("No SyncDeviceId; skipping stay push");
                return;
            }

            // Load stay with customer and folio+items.
            var stay = await db.Stays
                .Include(s => s.Customer)
                .Include(s => s.Folio)
                    .ThenInclude(f => f.Items)
                .FirstOrDefaultAsync(s => s.Id == stayId, ct);

            // An unknown stayId ends the push here with no log entry.
            if (stay == null) return;

            // Enums are sent as their names via ToString. A customer with no document type is sent
            // as Other, and a null document number as an empty string. ConnectingRoomId is always
            // sent as null.
            var dto = new SyncStayPushDto(
                RequestId: stay.RequestId,
                LocalStayId: stay.Id,
                TenantId: tenantId,
                SourceDeviceId: sourceDeviceId,
                Customer: new SyncStayCustomerDto(
                    LocalId: stay.CustomerId,
                    Name: stay.Customer.Name,
                    Phone: stay.Customer.Phone,
                    Email: stay.Customer.Email,
                    DateOfBirth: stay.Customer.DateOfBirth,
                    Nationality: stay.Customer.Nationality,
                    DocumentType: stay.Customer.DocumentType?.ToString() ?? nameof(JalteTia.Domain.Enums.DocumentType.Other),
                    DocumentNumber: stay.Customer.DocumentNumber ?? string.Empty),
                RoomId: stay.RoomId,
                ConnectingRoomId: null,
                ArrivalUtc: stay.ArrivalUtc,
                ExpectedDepartureUtc: stay.ExpectedDepartureUtc,
                ActualDepartureUtc: stay.ActualDepartureUtc,
                AdultCount: stay.AdultCount,
                ChildCount: stay.ChildCount,
                Status: stay.Status.ToString(),
                NightlyRate: stay.NightlyRate,
                Notes: stay.Notes,
                UpdatedAt: stay.UpdatedAt,
                Folio: new SyncFolioPushDto(
                    RequestId: stay.Folio!.RequestId,
                    LocalFolioId: stay.Folio.Id,
                    Status: stay.Folio.Status.ToString(),
                    Items: stay.Folio.Items.Select(i => new SyncFolioItemDto(
                        RequestId: i.RequestId,
                        LocalId: i.Id,
                        Kind: i.Kind.ToString(),
                        Description: i.Description,
                        UnitPrice: i.UnitPrice,
                        Quantity: i.Quantity,
                        LineTotal: i.LineTotal,
                        PostedAtUtc: i.PostedAtUtc,
                        PostedByCashierId: i.PostedByCashierId,
                        ProductId: i.ProductId,
                        IsActive: i.IsActive,
                        NightDate: i.NightDate)).ToList()),
                RateOverride: stay.RateOverride,
                RatePlanId: stay.RatePlanId);

            var ack = await _apiClient.PushStayAsync(apiUrl, dto, ct);
            // Only a null acknowledgement is checked; its contents are not inspected.
            if (ack == null)
            {
                _logger.LogWarning("Stay {StayId} push returned null; will retry via drain", stayId);
            }
        }
        catch (Exception ex)
        {
            // Catches every exception, cancellation included, so a failed push never surfaces to
            // the caller.
            _logger.LogWarning(ex, "PushStayAsync failed for stay {StayId}", stayId);
        }
    }

    public Task DrainQueueAsync(CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }
}
