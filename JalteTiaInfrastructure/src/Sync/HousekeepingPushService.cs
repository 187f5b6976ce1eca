/*
 * Sends housekeeping updates to the sync server and keeps a local queue of the ones it cannot
 * send. PushAsync tries the server directly. It stores the serialized update as a queue entry
 * tagged with Kind when no server address is set or when the call throws HttpRequestException.
 * DrainQueueAsync later replays those entries in Id order, drops the ones the server has settled,
 * and records attempts on the rest. Both methods read the server address from the Sync.ApiUrl
 * setting.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;

namespace JalteTia.Infrastructure.Sync;

public sealed class HousekeepingPushService : IHousekeepingPushService
{
    private readonly IJalteTiaDbContext _db;
    private readonly ISyncApiClient _api;
    private readonly ISettingsService _settings;
    private readonly ILogger<HousekeepingPushService> _logger;

    /// <summary>
    /// Tag that separates this service's rows in the shared SyncQueueEntries table; EnqueueAsync
    /// writes it and DrainQueueAsync filters on it, so both must use the same value.
    /// </summary>
    private const string Kind = "housekeeping";

    public HousekeepingPushService(
        IJalteTiaDbContext db,
        ISyncApiClient api,
        ISettingsService settings,
        ILogger<HousekeepingPushService> logger)
    {
        _db = db;
        _api = api;
        _settings = settings;
        _logger = logger;
    }

    public async Task<PushResponseDto> PushAsync(HousekeepingPushDto dto, CancellationToken ct = default)
    {
        var baseUrl = await _settings.GetAsync("Sync.ApiUrl");
        if (string.IsNullOrEmpty(baseUrl))
            return await EnqueueAsync(dto, "NoSyncBaseUrl", ct);

        try
        {
            return await _api.PushHousekeepingAsync(baseUrl, dto, ct);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogWarning(ex, "Housekeeping push failed; queueing");
            return await EnqueueAsync(dto, "Queued", ct);
        }
    }

    public async Task DrainQueueAsync(CancellationToken ct = default)
    {
        var pending = await _db.SyncQueueEntries
            .Where(e => e.Kind == Kind)
            .OrderBy(e => e.Id)
            .ToListAsync(ct);
        if (pending.Count == 0) return;

        var baseUrl = await _settings.GetAsync("Sync.ApiUrl");
        // Without an address nothing is attempted and the entries stay as they are; because
        // entries are loaded first, an empty queue returns before the setting is read.
        if (string.IsNullOrEmpty(baseUrl)) return;

        foreach (var entry in pending)
        {
            var dto = JsonSerializer.Deserialize<HousekeepingPushDto>(entry.Payload);
            // A payload that no longer deserializes is removed instead of retried; the removal is
            // persisted by the SaveChangesAsync call after the loop.
            if (dto is null)
            {
                _db.SyncQueueEntries.Remove(entry);
                continue;
            }
            try
            {
                var result = await _api.PushHousekeepingAsync(baseUrl, dto, ct);
                // Accepted or rejected with one of these reasons — either way, dequeue.
                var resolved = result.Accepted
                    || result.Reason == "Stale"
                    || result.Reason == "RoomNotInDeviceStore"
                    || result.Reason == "ManagerPinRequired";
                if (resolved)
                {
                    _db.SyncQueueEntries.Remove(entry);
                }
                else
                {
                    entry.Attempts++;
                    entry.LastAttemptAt = DateTime.UtcNow;
                    entry.LastError = result.Reason;
                }
            }
            catch (HttpRequestException ex)
            {
                entry.Attempts++;
                entry.LastAttemptAt = DateTime.UtcNow;
                entry.LastError = ex.Message;
                // Stops at the first transport failure, so later entries keep their counters
                // unchanged, while removals and counters already set in this pass are still saved
                // below.
                break;
            }
        }

        await _db.SaveChangesAsync(ct);
    }

    private async Task<PushResponseDto> EnqueueAsync(HousekeepingPushDto dto, string reason, CancellationToken ct)
    {
        _db.SyncQueueEntries.Add(new SyncQueueEntry
        {
            Kind = Kind,
            Payload = JsonSerializer.Serialize(dto),
            CreatedAt = DateTime.UtcNow
        });
        await _db.SaveChangesAsync(ct);
        // The caller gets an unaccepted response whose reason, NoSyncBaseUrl or Queued, tells why
        // the update was stored instead of sent.
        return new PushResponseDto(false, reason, "", DateTime.MinValue, DateTime.UtcNow);
    }
}
