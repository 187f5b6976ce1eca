/*
 * Uploads local audit log entries to the sync server in batches on a fixed 30-second timer. Each
 * tick opens its own DI scope, checks that sync is enabled and an API URL is set, then reads the
 * oldest entries whose SyncedAt is still null. The entries are converted to wire DTOs and pushed
 * in a single call. Only when the push returns a response are those rows stamped with SyncedAt and
 * saved, so SyncedAt acts as the outbox marker shared with whatever writes the audit rows.
 */
using System.Text.Json;
using System.Linq;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Infrastructure.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
namespace JalteTia.Infrastructure.Sync;

public class AuditBatchUploader
{
    /// <summary>Outbox audit-batch queue key.</summary>
    public const string QueueKind = "AuditBatch";
    /// <summary>
    /// Upper limit on rows per tick; for example, 450 pending rows are sent over three ticks as
    /// 200, 200 and 50.
    /// </summary>
    private const int BatchSize = 200;
    private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(30);

    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<AuditBatchUploader> _logger;
    private readonly PeriodicLoop _loop;

    public AuditBatchUploader(
        IServiceProvider serviceProvider,
        ILogger<AuditBatchUploader> logger)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
        // A failed tick is logged and the loop keeps running; unsynced rows stay unstamped and
        // are retried on the next tick.
        _loop = new PeriodicLoop(TickInterval, TickAsync, logger, "Audit batch upload tick");
    }

    public Task StartAsync() => _loop.StartAsync();

    public Task StopAsync() => _loop.StopAsync();

    /// <summary>
    /// Single audit-batch drain pass. Exposed for testability — the
    /// background loop just calls this every <see cref="TickInterval"/>.
    /// </summary>
    public async Task TickAsync(CancellationToken ct = default)
    {
        // The uploader is a singleton while the database context is scoped, so each tick creates
        // its own scope and the context lives only for that one pass.
        using var scope = _serviceProvider.CreateScope();
        var sp = scope.ServiceProvider;
        var db = sp.GetRequiredService<IJalteTiaDbContext>();
        var settings = sp.GetRequiredService<ISettingsService>();
        var apiClient = sp.GetRequiredService<ISyncApiClient>();

        // A missing setting counts as "false", and the comparison ignores case, so "True" or
        // "TRUE" enable sync while any other value disables it.
        var enabled = string.Equals(
            await settings.GetAsync("Sync.Enabled", "false") ?? "false",
            "true",
            StringComparison.OrdinalIgnoreCase);
        if (!enabled) return;
        var url = await settings.GetAsync("Sync.ApiUrl");
        if (string.IsNullOrWhiteSpace(url)) return;

        // The ordering comes before Take, so a batch always holds the oldest unsynced entries
        // rather than an arbitrary 200.
        var pending = await db.AuditLogEntries
            .Where(a => a.SyncedAt == null)
            .OrderBy(a => a.Timestamp)
            .Take(BatchSize)
            .ToListAsync(ct);

        if (pending.Count == 0) return;

        var batch = pending.Select(ToDto).ToList();
        var response = await apiClient.PushAuditBatchAsync(url, batch, ct);

        // A null response means the push did not succeed; the rows stay unstamped and are picked
        // up again by the next tick.
        if (response is null)
        {
            _logger.LogWarning("Audit batch of {Count} entries failed to push", pending.Count);
            return;
        }

        // Every row in the batch gets the same timestamp, whether the server counted it as
        // accepted, duplicate or rejected.
        var now = DateTime.UtcNow;
        foreach (var row in pending)
        {
            row.SyncedAt = now;
        }
        await db.SaveChangesAsync(ct);

        _logger.LogInformation(
            "Audit batch pushed: {Accepted} accepted, {Duplicates} duplicates, {Rejected} rejected",
            response.Accepted, response.Duplicates, response.Rejected);
    }

    /// <summary>
    /// Translates a local AuditLogEntry into the wire shape.
    /// Any OldValue/NewValue is folded into the Details field as JSON.
    /// Public for testability.
    /// </summary>
    public static SyncAuditEntryDto ToDto(AuditLogEntry entry)
    {
        // Starts from the plain Details text; when OldValue or NewValue is present it is replaced
        // by a JSON object such as {"details":"price change","old":"5","updated":"6"}.
        var details = entry.Details;
        if (entry.OldValue is not null || entry.NewValue is not null)
        {
            var combined = new
            {
                details = entry.Details,
                old = entry.OldValue,
                updated = entry.NewValue
            };
            details = JsonSerializer.Serialize(combined);
        }

        // A CashierId of zero or less becomes null, Timestamp is labelled UTC without converting
        // its value, a blank EntityId becomes null, and truncation applies after folding, so the
        // combined JSON counts toward the 500-character limit.
        return new SyncAuditEntryDto(
            CashierLocalId: entry.CashierId > 0 ? entry.CashierId : null,
            OccurredAt: DateTime.SpecifyKind(entry.Timestamp, DateTimeKind.Utc),
            EventType: entry.EventType,
            EntityType: entry.EntityType,
            EntityLocalId: string.IsNullOrWhiteSpace(entry.EntityId) ? null : entry.EntityId,
            Details: Truncate(details, 500));
    }

    /// <summary>
    /// Null passes through unchanged, as does any string of 500 characters or fewer; a
    /// 620-character string keeps only its first 500.
    /// </summary>
    private static string? Truncate(string? s, int max) =>
        s is null || s.Length <= max ? s : s[..max];
}
