/*
 * Keeps local stays, folios, folio items and customers in line with a sync server. Subscribe hooks
 * a hub event, and each event not raised by this device starts PullStaysAsync for that store. A
 * pull reads the API URL and a last-sync time from settings, fetches the changes since then and
 * upserts each item by request id. It then stores the server's reported time as the next starting
 * point. A semaphore lets one pull run at a time, and each settings or database access happens in
 * its own DI scope.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Handles "stays changed" notifications arriving over the SyncHub.
/// On a store-wide change, fetches the delta since the last known
/// <c>ServerNow</c> and upserts locally.
/// </summary>
public class StaySyncHandler
{
    /// <summary>
    /// Settings and the database context are resolved from a new scope per operation rather than
    /// held in fields, so each pull works with its own context instance.
    /// </summary>
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ISyncApiClient       _apiClient;
    private readonly ISyncHubClient       _hubClient;
    private readonly ILogger<StaySyncHandler> _logger;
    private bool       _subscribed;
    /// <summary>
    /// Serializes pulls: events arriving close together queue here instead of running side by side
    /// against the shared Stays_LastSync marker.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public StaySyncHandler(
        IServiceScopeFactory scopeFactory,
        ISyncApiClient apiClient,
        ISyncHubClient hubClient,
        ILogger<StaySyncHandler> logger)
    {
        _scopeFactory = scopeFactory;
        _apiClient    = apiClient;
        _hubClient    = hubClient;
        _logger       = logger;
    }

    /// <summary>Subscribe to SyncHub stay-change events and trigger pulls.</summary>
    public void Subscribe()
    {
        // Without this guard a second call would attach the handler twice, and every event would
        // start two pulls.
        if (_subscribed) return;
        _subscribed = true;
        _hubClient.StaysChanged += OnStaysChanged;
    }

    private void OnStaysChanged(int storeId, int? originDeviceId)
    {
        // The event signature is void, so the task is discarded and the raiser does not wait for
        // the pull.
        _ = HandleAsync(storeId, originDeviceId);
    }

    private async Task HandleAsync(int storeId, int? originDeviceId)
    {
        var localId = await GetLocalDeviceIdAsync();
        // Example: an event from device 5 on a device whose stored id is 5 is ignored, because
        // that device already holds the change; a null origin always pulls.
        if (originDeviceId is not null && originDeviceId.Value == localId) return;
        await PullStaysAsync(storeId);
    }

    private async Task<int> GetLocalDeviceIdAsync()
    {
        using var scope = _scopeFactory.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var raw = await settings.GetAsync("Sync.DeviceId");
        // A missing or non-numeric setting yields 0, so only events whose origin is 0 are then
        // treated as local.
        return int.TryParse(raw, out var id) ? id : 0;
    }

    // ======================================================
    // Pull
    // ======================================================

    public async Task PullStaysAsync(int storeId, CancellationToken ct = default)
    {
        // Waiting happens before the try, so if the token cancels the wait, the finally block does
        // not release a slot that was never taken.
        await _gate.WaitAsync(ct);
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            var db       = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

            var baseUrl = await settings.GetAsync("Sync.ApiUrl");
            // With no API URL configured, nothing is fetched and the last-sync marker stays as it
            // was.
            if (string.IsNullOrWhiteSpace(baseUrl)) return;

            var lastSync = await settings.GetAsync("Stays_LastSync");
            // With no stored or parseable marker, MinValue asks the server for the full history of
            // the store.
            DateTime storesSince = DateTime.MinValue;
            if (!string.IsNullOrWhiteSpace(lastSync)
                && DateTime.TryParse(lastSync,
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.RoundtripKind,
                    out var parsed))
                storesSince = parsed;

            var delta = await _apiClient.GetStaysDeltaAsync(
                baseUrl, storeId, storesSince, ct);
            // A null delta leaves the marker untouched, so the next pull asks for the same window
            // again.
            if (delta is null) return;

            foreach (var dto in delta.Items)
            {
                // The folio and its items are loaded together so the update branch can change the
                // folio and replace its items without further queries.
                var stay = await db.Stays
                    .Include(s => s.Folio).ThenInclude(f => f!.Items)
                    .FirstOrDefaultAsync(s => s.RequestId == dto.StayRequestId, ct);

                Customer? customer = null;
                if (!string.IsNullOrEmpty(dto.Customer.DocumentNumber))
                {
                    // Enum.TryParse is case-sensitive on names; any string that does not match
                    // falls back to Ci before the lookup.
                    var docType = Enum.TryParse<DocumentType>(dto.Customer.DocumentType, out var dt)
                        ? dt : DocumentType.Ci;
                    customer = await db.Customers.FirstOrDefaultAsync(c =>
                        c.DocumentType == docType
                        && c.DocumentNumber == dto.Customer.DocumentNumber, ct);

                    if (customer is null)
                    {
                        customer = new Customer
                        {
                            Name = dto.Customer.Name,
                            Phone = dto.Customer.Phone,
                            Email = dto.Customer.Email,
                            CustomerType = CustomerType.Walkin,
                            DateOfBirth = dto.Customer.DateOfBirth,
                            Nationality = dto.Customer.Nationality,
                            DocumentType = docType,
                            DocumentNumber = dto.Customer.DocumentNumber,
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = DateTime.UtcNow
                        };
                        db.Customers.Add(customer);
                        // Saved at once so the database assigns the customer's Id, which the stay
                        // below stores as CustomerId.
                        await db.SaveChangesAsync(ct);
                    }
                }

                // Stays whose guest has no document number are skipped, because the document type
                // and number are the only key used to match a customer; a new stay without a room
                // is skipped too, because a stay row needs its room.
                if (customer is null || (stay is null && dto.RoomId is null)) continue;

                // Unrecognised status strings fall back to Active for the stay and Open for the
                // folio.
                var status = Enum.TryParse<StayStatus>(dto.Status, out var s) ? s : StayStatus.Active;
                var folioStatus = Enum.TryParse<FolioStatus>(dto.Folio.Status, out var f) ? f : FolioStatus.Open;

                if (stay is null)
                {
                    stay = new Stay
                    {
                        RequestId = dto.StayRequestId,
                        RoomId = dto.RoomId!.Value,
                        CustomerId = customer.Id,
                        ArrivalUtc = dto.ArrivalUtc,
                        ExpectedDepartureUtc = dto.ExpectedDepartureUtc,
                        ActualDepartureUtc = dto.ActualDepartureUtc,
                        AdultCount = dto.AdultCount,
                        ChildCount = dto.ChildCount,
                        Status = status,
                        NightlyRate = dto.NightlyRate,
                        OpenedByCashierId = 0,
                        OpenedInShiftId = 0,
                        Notes = dto.Notes,
                        CreatedAt = dto.UpdatedAtUtc,
                        UpdatedAt = dto.UpdatedAtUtc
                    };
                    db.Stays.Add(stay);
                    // This save gives the stay its Id, which the folio needs as StayId; the folio
                    // save below likewise gives the items their FolioId.
                    await db.SaveChangesAsync(ct);

                    var folio = new Folio
                    {
                        RequestId = dto.Folio.FolioRequestId,
                        StayId = stay.Id,
                        Status = folioStatus,
                        CreatedAt = dto.UpdatedAtUtc,
                        UpdatedAt = dto.UpdatedAtUtc
                    };
                    db.Folios.Add(folio);
                    await db.SaveChangesAsync(ct);

                    foreach (var i in dto.Folio.Items)
                    {
                        // An unrecognised kind falls back to Stay.
                        var kind = Enum.TryParse<FolioItemKind>(i.Kind, out var k) ? k : FolioItemKind.Stay;
                        db.FolioItems.Add(new FolioItem
                        {
                            RequestId = i.ItemRequestId,
                            FolioId = folio.Id,
                            Kind = kind,
                            Description = i.Description,
                            UnitPrice = i.UnitPrice,
                            Quantity = i.Quantity,
                            LineTotal = i.LineTotal,
                            PostedAtUtc = i.PostedAtUtc,
                            PostedByCashierId = i.PostedByCashierId,
                            ProductId = i.ProductId,
                            IsActive = i.IsActive,
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = DateTime.UtcNow
                        });
                    }
                    // A failure part way through leaves earlier items saved, but because stays are
                    // matched by RequestId, the repeated pull updates them instead of adding
                    // copies.
                    await db.SaveChangesAsync(ct);
                }
                else
                {
                    stay.CustomerId = customer.Id;
                    // A null RoomId keeps the current room (a new stay without one was skipped
                    // above).
                    stay.RoomId = dto.RoomId ?? stay.RoomId;
                    stay.ArrivalUtc = dto.ArrivalUtc;
                    stay.ExpectedDepartureUtc = dto.ExpectedDepartureUtc;
                    stay.ActualDepartureUtc = dto.ActualDepartureUtc;
                    stay.AdultCount = dto.AdultCount;
                    stay.ChildCount = dto.ChildCount;
                    stay.Status = status;
                    stay.NightlyRate = dto.NightlyRate;
                    stay.Notes = dto.Notes;
                    stay.UpdatedAt = dto.UpdatedAtUtc;

                    // The folio was loaded by the Include above; its status and time follow the
                    // server values.
                    stay.Folio!.Status = folioStatus;
                    stay.Folio.UpdatedAt = dto.UpdatedAtUtc;

                    // All current items are deleted and the server's list is added in full, so
                    // items removed on the server disappear here and re-added rows get a fresh
                    // CreatedAt.
                    db.FolioItems.RemoveRange(stay.Folio.Items);
                    foreach (var i in dto.Folio.Items)
                    {
                        var kind = Enum.TryParse<FolioItemKind>(i.Kind, out var k) ? k : FolioItemKind.Stay;
                        db.FolioItems.Add(new FolioItem
                        {
                            RequestId = i.ItemRequestId,
                            FolioId = stay.Folio.Id,
                            Kind = kind,
                            Description = i.Description,
                            UnitPrice = i.UnitPrice,
                            Quantity = i.Quantity,
                            LineTotal = i.LineTotal,
                            PostedAtUtc = i.PostedAtUtc,
                            PostedByCashierId = i.PostedByCashierId,
                            ProductId = i.ProductId,
                            IsActive = i.IsActive,
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = DateTime.UtcNow
                        });
                    }
                    await db.SaveChangesAsync(ct);
                }
            }

            // Written only after every item is handled, in round-trip "O" form, which the parse
            // above reads back with its DateTimeKind kept; the server's clock, not this device's,
            // sets the next starting point.
            await settings.SetAsync("Stays_LastSync",
                delta.ServerNow.ToString("O",
                    System.Globalization.CultureInfo.InvariantCulture));

            // The count covers every item received, including those skipped for lacking a document
            // number or room.
            _logger.LogInformation("Pulled {Count} stay(s) from SyncApi", delta.Items.Count);
        }
        catch (Exception ex)
        {
            // Cancellation during the body also ends here and is logged rather than thrown, so
            // callers of PullStaysAsync never see the exception.
            _logger.LogWarning(ex, "PullStaysAsync failed");
        }
        finally
        {
            _gate.Release();
        }
    }
}
