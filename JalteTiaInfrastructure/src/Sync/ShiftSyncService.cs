/*
 * Sends a summary of a closed shift to a remote sync API and keeps failed uploads in a database
 * queue for retry. PushShiftAsync builds the summary from the shift, its sales, payments and
 * invoices, and pushes it. If the push returns null, it stores the summary as JSON in a
 * SyncQueueEntry tagged with QueueKind. DrainQueueAsync later resends those entries, oldest first.
 * Both methods resolve the database context and settings from their own scope and return early
 * when the Sync.ApiUrl setting is blank.
 */
using System.Text.Json;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

public class ShiftSyncService : IShiftSyncService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ISyncApiClient _apiClient;
    private readonly ILogger<ShiftSyncService> _logger;

    /// <summary>
    /// DrainQueueAsync filters on this tag, so queue rows of other kinds in the same table are left
    /// untouched.
    /// </summary>
    public const string QueueKind = "ShiftUpload";

    public ShiftSyncService(IServiceProvider serviceProvider, ISyncApiClient apiClient, ILogger<ShiftSyncService> logger)
    {
        _serviceProvider = serviceProvider;
        _apiClient = apiClient;
        _logger = logger;
    }

    public async Task PushShiftAsync(int shiftId, CancellationToken ct = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var baseUrl = await settings.GetAsync("Sync.ApiUrl", null);
        if (string.IsNullOrWhiteSpace(baseUrl)) return;

        // BuildDtoAsync returns null for a missing or unclosed shift, and then nothing is pushed
        // or queued.
        var dto = await BuildDtoAsync(db, shiftId, ct);
        if (dto == null) return;

        var result = await _apiClient.PushShiftAsync(baseUrl, dto, ct);
        // A null result from the client counts as failure. The DTO is queued unchanged, so a later
        // drain sends the same figures even if the shift data has changed since.
        if (result != null)
        {
            _logger.LogInformation("Shift {ShiftId} synced to server as {ServerId}", shiftId, result.Id);
        }
        else
        {
            _logger.LogWarning("Shift {ShiftId} push failed, queueing", shiftId);
            db.SyncQueueEntries.Add(new SyncQueueEntry
            {
                Kind = QueueKind,
                Payload = JsonSerializer.Serialize(dto),
                CreatedAt = DateTime.UtcNow,
            });
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task DrainQueueAsync(CancellationToken ct = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var baseUrl = await settings.GetAsync("Sync.ApiUrl", null);
        if (string.IsNullOrWhiteSpace(baseUrl)) return;

        // Entries are sent in CreatedAt order, so older shifts reach the server before newer ones.
        var entries = await db.SyncQueueEntries
            .Where(e => e.Kind == QueueKind)
            .OrderBy(e => e.CreatedAt)
            .ToListAsync(ct);
        if (entries.Count == 0) return;

        foreach (var entry in entries)
        {
            SyncShiftPushDto? dto;
            // A payload that fails to deserialize, or that deserializes to null, is removed rather
            // than retried.
            try { dto = JsonSerializer.Deserialize<SyncShiftPushDto>(entry.Payload); }
            catch { dto = null; }
            if (dto == null)
            {
                db.SyncQueueEntries.Remove(entry);
                continue;
            }

            var result = await _apiClient.PushShiftAsync(baseUrl, dto, ct);
            if (result != null)
            {
                db.SyncQueueEntries.Remove(entry);
            }
            else
            {
                // A failed entry stays queued with its Attempts raised by one. Nothing here caps
                // retries, so it is tried again on every drain.
                entry.Attempts++;
                entry.LastAttemptAt = DateTime.UtcNow;
                entry.LastError = "Push failed";
            }
        }

        // Removals and attempt updates are saved together only after the loop. If a push throws
        // part way through, none of this drain's changes are stored.
        await db.SaveChangesAsync(ct);
        // The count covers every loaded entry, whether it was pushed, kept or dropped.
        _logger.LogInformation("Shift queue drain complete: processed {Count} entries", entries.Count);
    }

    private static async Task<SyncShiftPushDto?> BuildDtoAsync(IJalteTiaDbContext db, int shiftId, CancellationToken ct)
    {
        var shift = await db.Shifts.FirstOrDefaultAsync(s => s.Id == shiftId, ct);
        if (shift == null || shift.Status != ShiftStatus.Closed || shift.ClosedAt == null)
            return null;

        var cashierName = await db.Cashiers
            .Where(c => c.Id == shift.CashierId)
            .Select(c => c.Name)
            .FirstOrDefaultAsync(ct);

        await db.ShiftCashMovements
            .Where(m => m.ShiftId == shiftId)
            .ToListAsync(ct);

        var sales = await db.Sales
            .Where(s => s.ShiftId == shiftId)
            .ToListAsync(ct);

        var saleIds = sales.Select(s => s.Id).ToList();

        // With no sales, both lookups are skipped and the collections are empty, so every total
        // below comes out as zero.
        var payments = saleIds.Count > 0
            ? await db.SalePayments
                .Where(p => saleIds.Contains(p.SaleId))
                .ToListAsync(ct)
            : [];

        var invoices = saleIds.Count > 0
            ? await db.FiscalInvoices
                .Where(i => i.SaleId != null && saleIds.Contains(i.SaleId.Value))
                .ToListAsync(ct)
            : [];

        // Only payments on sales with at least one non-proforma invoice are counted, grouped by
        // the enum name. For example, Cash 50, Cash 70 and Card 80 give {"Cash":120,"Card":80}.
        var paymentTotalsByType = payments
            .Where(p => invoices.Any(i => i.SaleId == p.SaleId && i.InvoiceType != InvoiceType.Proforma))
            .GroupBy(p => p.PaymentType.ToString())
            .ToDictionary(g => g.Key, g => g.Sum(p => p.Amount));

        var totalSales = invoices
            .Where(i => i.TransactionType == TransactionType.Sale && i.InvoiceType != InvoiceType.Proforma)
            .Sum(i => i.TotalAmount);

        var totalReturns = invoices
            .Where(i => i.TransactionType == TransactionType.Return && i.InvoiceType != InvoiceType.Proforma)
            .Sum(i => i.TotalAmount);

        // This counts non-proforma sale invoices, not Sale rows, so a sale without an invoice adds
        // nothing.
        var salesCount = invoices
            .Count(i => i.InvoiceType != InvoiceType.Proforma && i.TransactionType == TransactionType.Sale);

        // A CashierId of zero or less is sent as null. The stored times are marked as UTC without
        // conversion. Missing cash figures become 0, and the payment totals travel as a JSON
        // string.
        return new SyncShiftPushDto(
            shift.Id,
            shift.CashierId > 0 ? shift.CashierId : null,
            cashierName,
            DateTime.SpecifyKind(shift.OpenedAt, DateTimeKind.Utc),
            DateTime.SpecifyKind(shift.ClosedAt.Value, DateTimeKind.Utc),
            shift.OpeningFloat,
            shift.ExpectedCash ?? 0m,
            shift.CountedCash ?? 0m,
            shift.Discrepancy ?? 0m,
            totalSales,
            totalReturns,
            salesCount,
            JsonSerializer.Serialize(paymentTotalsByType)
        );
    }
}
