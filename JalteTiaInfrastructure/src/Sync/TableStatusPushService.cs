/*
 * Sends table status updates to the sync API and queues them locally when that fails. PushAsync
 * reads Sync.ApiUrl. If the URL is missing, or the call throws HttpRequestException, the update is
 * stored as JSON and a not-accepted response carrying a reason is returned. DrainQueueAsync
 * replays queued rows oldest first and removes the rows that are accepted, permanently rejected or
 * unreadable. It counts attempts on other rejections, stops at the first network failure and
 * commits all changes with a single save.
 */
using System.Text.Json;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Reports a hall table's Identified/Clear state to JalteTiaSync for
/// the central fleet view. Best-effort: a failed push is queued in
/// SyncQueueEntries and retried on reconcile drains.
/// </summary>
public sealed class TableStatusPushService(
    IJalteTiaDbContext db,
    ISyncApiClient api,
    ISettingsService settings,
    ILogger<TableStatusPushService> logger) : ITableStatusPushService
{
    /// <summary>
    /// The Kind tag lets DrainQueueAsync pick out only the rows this service wrote, since it
    /// filters the shared queue table by this value.
    /// </summary>
    private const string Kind = "table-status";

    public async Task<PushResponseDto> PushAsync(TableStatusPushDto dto, CancellationToken ct = default)
    {
        var baseUrl = await settings.GetAsync("Sync.ApiUrl");
        if (string.IsNullOrEmpty(baseUrl))
        {
            // The reason "NoSyncBaseUrl" tells the caller that nothing was attempted, while
            // "Queued" means the network call failed.
            return await EnqueueAsync(dto, reason: "NoSyncBaseUrl", ct);
        }

        try
        {
            return await api.PushTableStatusAsync(baseUrl, dto, ct);
        }
        catch (HttpRequestException ex)
        {
            logger.LogWarning(ex, "Table status push failed; queueing");
            return await EnqueueAsync(dto, reason: "Queued", ct);
        }
    }

    public async Task DrainQueueAsync(CancellationToken ct = default)
    {
        // Ordering by Id replays rows in insertion order, so older pushes go out before newer
        // ones.
        var pending = await db.SyncQueueEntries
            .Where(e => e.Kind == Kind)
            .OrderBy(e => e.Id)
            .ToListAsync(ct);
        if (pending.Count == 0)
        {
            return;
        }

        // With no URL the queue is left untouched and no attempt is counted.
        var baseUrl = await settings.GetAsync("Sync.ApiUrl");
        if (string.IsNullOrEmpty(baseUrl))
        {
            return;
        }

        foreach (var entry in pending)
        {
            var dto = JsonSerializer.Deserialize<TableStatusPushDto>(entry.Payload);
            if (dto is null)
            {
                // A payload that deserializes to null can never be sent, so the row is dropped.
                db.SyncQueueEntries.Remove(entry);
                continue;
            }

            try
            {
                var response = await api.PushTableStatusAsync(baseUrl, dto, ct);
                if (response.Accepted || response.Reason is "Stale" or "TableNotInDeviceStore")
                {
                    // Accepted, or permanently unappliable (older than last
                    // write / device not registered) — drop it either way so
                    // the queue cannot stall.
                    db.SyncQueueEntries.Remove(entry);
                }
                else
                {
                    // Rows rejected for other reasons stay queued for the next drain. This code
                    // sets no limit on attempts.
                    entry.Attempts++;
                    entry.LastAttemptAt = DateTime.UtcNow;
                    entry.LastError = response.Reason;
                }
            }
            catch (HttpRequestException ex)
            {
                entry.Attempts++;
                entry.LastAttemptAt = DateTime.UtcNow;
                entry.LastError = ex.Message;
                // Rows already handled in this pass are still saved by the save below.
                break; // backend unreachable; stop this pass
            }
        }

        await db.SaveChangesAsync(ct);
    }

    private async Task<PushResponseDto> EnqueueAsync(TableStatusPushDto dto, string reason, CancellationToken ct)
    {
        db.SyncQueueEntries.Add(new SyncQueueEntry
        {
            Kind = Kind,
            Payload = JsonSerializer.Serialize(dto),
            CreatedAt = DateTime.UtcNow
        });
        await db.SaveChangesAsync(ct);
        // The returned response is not accepted, carries the reason and has an empty string and
        // DateTime.MinValue in its other fields.
        return new PushResponseDto(false, reason, string.Empty, DateTime.MinValue, DateTime.UtcNow);
    }
}
