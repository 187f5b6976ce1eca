/*
 * Uploads fiscal invoices to the sync server and retries the failed ones in batches.
 * PushInvoiceAsync loads one unsynced invoice with its sale lines and turns it into a
 * SyncInvoicePushDto through BuildDto. After sending, it either stamps SyncedAt or stores the
 * serialized DTO as an InvoiceUpload queue entry. DrainQueueAsync reads those entries oldest
 * first, sends them in groups of 50, and removes each entry whose RequestId the server reports as
 * successful. Both methods open their own DI scope for the database context and settings, and do
 * nothing while Sync.ApiUrl is blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

public class InvoiceSyncService : IInvoiceSyncService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ISyncApiClient _apiClient;
    private readonly ILogger<InvoiceSyncService> _logger;

    public InvoiceSyncService(
        IServiceProvider serviceProvider,
        ISyncApiClient apiClient,
        ILogger<InvoiceSyncService> logger)
    {
        _serviceProvider = serviceProvider;
        _apiClient = apiClient;
        _logger = logger;
    }

    public async Task PushInvoiceAsync(int invoiceId, CancellationToken ct = default)
    {
        // A new scope on each call gives this method its own database context instead of one
        // shared across calls to this service.
        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

        var url = await settings.GetAsync("Sync.ApiUrl");
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        var invoice = await db.FiscalInvoices
            .FirstOrDefaultAsync(i => i.Id == invoiceId, ct);

        if (invoice is null)
        {
            return;
        }

        // An invoice already stamped as synced is not sent again, so after the first success,
        // repeated calls for the same id do nothing.
        if (invoice.SyncedAt is not null)
        {
            return;
        }

        Sale? sale = null;
        if (invoice.SaleId is not null)
        {
            sale = await db.Sales
                .Include(s => s.Items)
                .FirstOrDefaultAsync(s => s.Id == invoice.SaleId.Value, ct);
        }

        var dto = BuildDto(invoice, sale!, db);

        var result = await _apiClient.PushInvoiceAsync(url, dto, ct);

        // A null result is the only failure signal checked here; the queued payload is the DTO
        // already built, so a later drain sends exactly this snapshot.
        if (result is not null)
        {
            invoice.SyncedAt = DateTime.UtcNow;
            await db.SaveChangesAsync(ct);
            _logger.LogInformation("Invoice {InvoiceId} synced to server as {ServerId}", invoiceId, result.Id);
        }
        else
        {
            _logger.LogWarning("Invoice {InvoiceId} push failed, queueing", invoiceId);
            db.SyncQueueEntries.Add(new SyncQueueEntry
            {
                Kind = "InvoiceUpload",
                Payload = JsonSerializer.Serialize(dto),
                CreatedAt = DateTime.UtcNow
            });
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task DrainQueueAsync(CancellationToken ct = default)
    {
        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

        var url = await settings.GetAsync("Sync.ApiUrl");
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        var entries = await db.SyncQueueEntries
            .Where(e => e.Kind == "InvoiceUpload")
            .OrderBy(e => e.CreatedAt)
            .ToListAsync(ct);

        if (entries.Count == 0)
        {
            return;
        }

        // Example: 120 entries become chunks of 50, 50 and 20. Each chunk is sent as one batch
        // request and saved on its own, so the results of earlier chunks are kept if a later one
        // throws.
        var chunks = Chunk(entries, 50);
        foreach (var chunk in chunks)
        {
            var dtos = new List<SyncInvoicePushDto>();
            foreach (var entry in chunk)
            {
                var dto = JsonSerializer.Deserialize<SyncInvoicePushDto>(entry.Payload);
                if (dto is not null)
                {
                    dtos.Add(dto);
                }
            }

            // If no payload in a chunk deserializes, the chunk is skipped and its entries are left
            // unchanged.
            if (dtos.Count == 0)
            {
                continue;
            }

            var result = await _apiClient.PushInvoiceBatchAsync(url, dtos, ct);
            if (result is not null)
            {
                var succeededRequestIds = result.Results
                    .Where(r => r.Success)
                    .Select(r => r.RequestId)
                    .ToHashSet();

                // Payloads are deserialized again here to match each entry to its RequestId in the
                // batch results.
                foreach (var entry in chunk)
                {
                    var dto = JsonSerializer.Deserialize<SyncInvoicePushDto>(entry.Payload);
                    if (dto is not null && succeededRequestIds.Contains(dto.RequestId))
                    {
                        db.SyncQueueEntries.Remove(entry);
                    }
                    else
                    {
                        // Entries not reported as successful stay queued. Their error comes from
                        // the matching result, or is Unknown when none matches, which includes
                        // payloads that did not deserialize.
                        entry.Attempts++;
                        entry.LastAttemptAt = DateTime.UtcNow;
                        entry.LastError = result.Results
                            .FirstOrDefault(r => r.RequestId == dto?.RequestId)?.Error ?? "Unknown";
                    }
                }
            }
            else
            {
                // With no batch result at all, every entry in the chunk counts as a failed
                // attempt.
                foreach (var entry in chunk)
                {
                    entry.Attempts++;
                    entry.LastAttemptAt = DateTime.UtcNow;
                    entry.LastError = "Batch request failed";
                }
            }

            await db.SaveChangesAsync(ct);
        }

        // The count covers all loaded entries, whether or not they were sent or removed.
        _logger.LogInformation("Invoice queue drain complete: processed {Count} entries", entries.Count);
    }

    private SyncInvoicePushDto BuildDto(FiscalInvoice invoice, Sale sale, IJalteTiaDbContext db)
    {
        var lines = new List<SyncInvoiceLineSummaryDto>();
        if (sale is not null)
        {
            // Distinct product ids let one query fetch every category; example: items with
            // products 3, 3 and 7 look up ids 3 and 7 once each.
            var productIds = sale.Items
                .Where(i => i.ProductId is not null)
                .Select(i => i.ProductId!.Value)
                .Distinct()
                .ToList();

            var categoryMap = new Dictionary<int, int?>();
            if (productIds.Count > 0)
            {
                categoryMap = db.Products
                    .Where(p => productIds.Contains(p.Id))
                    .ToDictionary(p => p.Id, p => p.CategoryId);
            }

            foreach (var item in sale.Items)
            {
                // Items with no product, or whose product was not in the query result, get a null
                // category.
                var categoryId = item.ProductId is not null && categoryMap.TryGetValue(item.ProductId.Value, out var catId)
                    ? catId
                    : null;

                lines.Add(new SyncInvoiceLineSummaryDto(
                    item.ProductId,
                    item.ProductName,
                    categoryId,
                    item.Quantity,
                    item.UnitPrice,
                    item.LineTotal,
                    item.TaxLabel
                ));
            }
        }

        // A null InvoiceNumber becomes an empty string, a missing SdcDateTime falls back to the
        // current UTC time, and the enum fields are sent as their names.
        return new SyncInvoicePushDto(
            invoice.RequestId,
            invoice.InvoiceNumber ?? "",
            invoice.InvoiceCounter,
            invoice.SdcDateTime ?? DateTime.UtcNow,
            invoice.TotalAmount,
            invoice.InvoiceType.ToString(),
            invoice.TransactionType.ToString(),
            invoice.VerificationUrl,
            invoice.VerificationQRCode,
            invoice.BuyerId,
            invoice.CashierName,
            invoice.PaymentSummary,
            invoice.Status.ToString(),
            invoice.CustomerId,
            lines,
            invoice.OrderId,
            invoice.ReferentDocumentNumber
        );
    }

    private static List<List<T>> Chunk<T>(List<T> source, int size)
    {
        var result = new List<List<T>>();
        // Example with 120 items and size 50: i = 0 and i = 50 take 50 each, and i = 100 takes
        // Math.Min(50, 20) = 20, so the last chunk holds the remainder.
        for (int i = 0; i < source.Count; i += size)
        {
            result.Add(source.GetRange(i, Math.Min(size, source.Count - i)));
        }
        return result;
    }
}
