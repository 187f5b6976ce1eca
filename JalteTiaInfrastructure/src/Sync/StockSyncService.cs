/*
 * Pushes local stock movements to a remote sync API whose URL is read from settings, and stores
 * failed pushes as serialized queue entries that a later drain retries in creation order. The
 * push, drain and stock-take methods each open their own DI scope for the database context and
 * settings, while the API client and logger live as long as the service. BuildDtoAsync gives a
 * movement a persisted client movement id before mapping it, so the first push and every queued
 * retry send the same id. A blank URL makes push and drain return without work and makes
 * stock-take completion return false.
 */
using System.Text.Json;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

public class StockSyncService : IStockSyncService
{
    /// <summary>
    /// Root provider, used to create a fresh scope per operation so each call gets its own database
    /// context.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly ISyncApiClient _apiClient;
    private readonly ILogger<StockSyncService> _logger;

    /// <summary>
    /// Stored as the Kind of queued entries and used by DrainQueueAsync as its filter, so changing
    /// it strands rows already queued under the old value.
    /// </summary>
    public const string MovementQueueKind = "StockMovementUpload";

    public StockSyncService(
        IServiceProvider serviceProvider,
        ISyncApiClient apiClient,
        ILogger<StockSyncService> logger)
    {
        _serviceProvider = serviceProvider;
        _apiClient = apiClient;
        _logger = logger;
    }

    public async Task PushMovementAsync(int movementId, CancellationToken ct = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

        var url = await settings.GetAsync("Sync.ApiUrl");
        // Sync not configured: nothing is pushed or queued, so the movement keeps SyncedAt unset.
        if (string.IsNullOrWhiteSpace(url)) return;

        var movement = await db.StockMovements.FirstOrDefaultAsync(m => m.Id == movementId, ct);
        if (movement == null) return;

        var dto = await BuildDtoAsync(db, movement, ct);
        if (dto == null) return;

        var result = await _apiClient.PushStockMovementAsync(url, dto, ct);
        // A null result is treated as a failed push; only success stamps SyncedAt.
        if (result != null)
        {
            movement.SyncedAt = DateTime.UtcNow;
            await db.SaveChangesAsync(ct);
            _logger.LogInformation("Stock movement {Id} pushed as server {ServerId}", movementId, result.Id);
            return;
        }

        _logger.LogWarning("Stock movement {Id} push failed, queueing", movementId);
        // The payload holds the DTO built above, client id included, so a retry resends exactly
        // this data rather than rebuilding it.
        db.SyncQueueEntries.Add(new SyncQueueEntry
        {
            Kind = MovementQueueKind,
            Payload = JsonSerializer.Serialize(new QueuedMovement(movement.Id, dto)),
            CreatedAt = DateTime.UtcNow,
        });
        await db.SaveChangesAsync(ct);
    }

    public async Task DrainQueueAsync(CancellationToken ct = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

        var url = await settings.GetAsync("Sync.ApiUrl");
        if (string.IsNullOrWhiteSpace(url)) return;

        var entries = await db.SyncQueueEntries
            .Where(e => e.Kind == MovementQueueKind)
            .OrderBy(e => e.CreatedAt)
            .ToListAsync(ct);
        if (entries.Count == 0) return;

        // One timestamp is shared by every entry touched in this drain.
        var now = DateTime.UtcNow;
        foreach (var entry in entries)
        {
            QueuedMovement? parsed;
            try { parsed = JsonSerializer.Deserialize<QueuedMovement>(entry.Payload); }
            catch { parsed = null; }

            // Unreadable or null payloads are removed, not retried.
            if (parsed == null)
            {
                db.SyncQueueEntries.Remove(entry);
                continue;
            }

            var result = await _apiClient.PushStockMovementAsync(url, parsed.Dto, ct);
            if (result != null)
            {
                db.SyncQueueEntries.Remove(entry);
                // The entry is removed even if the movement row no longer exists; SyncedAt is set
                // only when it is found.
                var movement = await db.StockMovements.FirstOrDefaultAsync(m => m.Id == parsed.MovementId, ct);
                if (movement != null) movement.SyncedAt = now;
            }
            else
            {
                // Failures are only counted here; no attempt limit applies, so the entry is tried
                // again on every drain.
                entry.Attempts++;
                entry.LastAttemptAt = now;
                entry.LastError = "Push failed";
            }
        }

        // Changes are saved once after the loop, so if it throws or is cancelled midway, removals
        // for entries already pushed are lost and those entries are sent again next drain.
        await db.SaveChangesAsync(ct);
        // The count covers pushed, dropped and failed entries alike.
        _logger.LogInformation("Stock movement queue drain complete: {Count} entries processed", entries.Count);
    }

    public async Task<bool> CompleteStockTakeAsync(SyncStockTakeCommand command, CancellationToken ct = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

        var url = await settings.GetAsync("Sync.ApiUrl");
        // An unconfigured URL and a failed API call both yield false.
        if (string.IsNullOrWhiteSpace(url)) return false;

        var result = await _apiClient.CompleteStockTakeAsync(url, command, ct);
        return result is not null;
    }

    /// <summary>
    /// Per-store stock comes from the Host's delta feed, which StockPullService applies.
    /// </summary>
    public Task<bool> PullStoreStockAsync(CancellationToken ct = default) =>
        _serviceProvider.GetRequiredService<StockPullService>().PullAsync(ct);

    /// <summary>
    /// Assigns and saves a client movement id on first use before any push, so later calls reuse
    /// it; then maps the movement to the push DTO.
    /// </summary>
    internal static async Task<SyncStockMovementPushDto?> BuildDtoAsync(IJalteTiaDbContext db,
        StockMovement movement, CancellationToken ct)
    {
        var clientId = movement.ClientMovementId ?? Guid.NewGuid();
        if (movement.ClientMovementId == null)
        {
            movement.ClientMovementId = clientId;
            await db.SaveChangesAsync(ct);
        }

        // A CashierId of zero or below skips the lookup and sends null for both cashier fields.
        var cashierName = movement.CashierId > 0
            ? await db.Cashiers.AsNoTracking().Where(c => c.Id == movement.CashierId).Select(c => c.Name).FirstOrDefaultAsync(ct)
            : null;

        var (type, origin) = Map(movement.MovementType);
        return new SyncStockMovementPushDto(
            ClientMovementId: clientId,
            ProductId: movement.ProductId,
            Quantity: movement.Quantity,
            MovementType: type,
            Origin: origin,
            CashierId: movement.CashierId > 0 ? movement.CashierId : null,
            CashierName: cashierName,
            Reason: movement.Reason,
            ReferenceId: movement.ReferenceId?.ToString(),
            SourceCreatedAt: DateTime.SpecifyKind(movement.CreatedAt, DateTimeKind.Utc));
    }

    /// <summary>
    /// Any movement type not listed falls back to a stock adjustment from the POS.
    /// </summary>
    private static (string Type, string Origin) Map(JalteTia.Domain.Enums.MovementType t) => t switch
    {
        JalteTia.Domain.Enums.MovementType.Waste => ("Waste", "PosWaste"),
        JalteTia.Domain.Enums.MovementType.Adjustment => ("StockAdjustment", "PosAdjustment"),
        JalteTia.Domain.Enums.MovementType.StockTake => ("StockTake", "PosStockTake"),
        JalteTia.Domain.Enums.MovementType.Receipt => ("PurchaseReceive", "AdminPO"),
        JalteTia.Domain.Enums.MovementType.Sale => ("Sale", "Sale"),
        JalteTia.Domain.Enums.MovementType.Refund => ("Refund", "Refund"),
        _ => ("StockAdjustment", "PosAdjustment"),
    };

    /// <summary>
    /// Shape of a queued payload: the local movement id, used to stamp SyncedAt after a later
    /// success, plus the DTO to resend.
    /// </summary>
    private record QueuedMovement(int MovementId, SyncStockMovementPushDto Dto);
}
