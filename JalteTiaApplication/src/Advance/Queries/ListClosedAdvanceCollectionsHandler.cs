/*
 * Builds summaries of closed advance collections by loading advance-related fiscal invoices and
 * customer names once, then tracing each collection invoice back through its chain of referenced
 * documents in memory. Each chain that reaches a root advance invoice yields one summary with the
 * remaining net balance, the customer name and the key dates. An optional search term then filters
 * the summaries by customer name or anchor invoice number.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Application.Advance.Queries;

public class ListClosedAdvanceCollectionsHandler : IRequestHandler<ListClosedAdvanceCollectionsQuery, List<AdvanceCollectionSummary>>
{
    private readonly IJalteTiaDbContext _dbContext;

    public ListClosedAdvanceCollectionsHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<AdvanceCollectionSummary>> Handle(ListClosedAdvanceCollectionsQuery query, CancellationToken cancellationToken)
    {
        // Advances, advance refunds and the final invoices that close them are loaded in one
        // query, so the chain walk below runs in memory without further database round trips.
        var allAdvanceInvoices = await _dbContext.FiscalInvoices
            .Where(i => i.InvoiceType == Domain.Enums.InvoiceType.AdvanceInvoice || i.InvoiceType == Domain.Enums.InvoiceType.AdvanceRefund || i.TransactionType == Domain.Enums.TransactionType.AdvanceCollection)
            .ToListAsync(cancellationToken);

        // Invoices without a number are left out, and when several share a number only the first
        // one loaded is kept.
        var invoiceDictionary = allAdvanceInvoices
            .Where(i => !string.IsNullOrEmpty(i.InvoiceNumber))
            .GroupBy(i => i.InvoiceNumber!)
            .ToDictionary(g => g.Key, g => g.First());

        // Every customer's name is loaded by Id, so the loop needs no per-collection lookup.
        var customers = await _dbContext.Customers.ToDictionaryAsync(c => c.Id, c => c.Name, cancellationToken);

        var advanceCollectionInvoices = allAdvanceInvoices
            .Where(i => i.TransactionType == Domain.Enums.TransactionType.AdvanceCollection);

        var allCollections = new List<AdvanceCollectionSummary>();

        foreach (var col in advanceCollectionInvoices)
        {
            // The collection invoice itself is part of the chain, so it counts in the sums and
            // dates below.
            var chain = new List<Domain.Entities.FiscalInvoice> { col };
            var refNum = col.ReferentDocumentNumber;
            Domain.Entities.FiscalInvoice? advInv = null;

            // The walk stops when a reference is null or names an invoice not in the dictionary,
            // such as a regular invoice outside the loaded set.
            while (refNum != null && invoiceDictionary.TryGetValue(refNum, out var other))
            {
                // Guards against reference cycles, which would otherwise loop forever.
                if (chain.Contains(other)) break;
                chain.Add(other);
                if (other.InvoiceType == Domain.Enums.InvoiceType.AdvanceInvoice && other.ReferentDocumentNumber == null)
                {
                    // Found the root advance invoice
                    advInv = other;
                    break;
                }
                refNum = other.ReferentDocumentNumber;
            }

            // Chains that never reach a root advance invoice produce no summary.
            if (advInv == null) continue;

            var invoicedNet = chain
                .Where(i => i.InvoiceType == Domain.Enums.InvoiceType.AdvanceInvoice)
                .Sum(i => i.AmountWithoutVat);

            var usedNet = chain
                .Where(i => i.InvoiceType == Domain.Enums.InvoiceType.Invoice)
                .Sum(i => i.AmountWithoutVat);

            // Example: advances of 300 and 200 and one 400 Invoice in the chain give 500 - 400 =
            // 100.
            var remainingBalance = invoicedNet - usedNet;

            // The name stays null when the collection has no customer or the Id is unknown.
            var custName = col.CustomerId != null && customers.TryGetValue(col.CustomerId.Value, out var name)
                ? name
                : null;

            allCollections.Add(new AdvanceCollectionSummary(
                AnchorInvoiceNumber: advInv.InvoiceNumber!,
                CustomerId: col.CustomerId,
                CustomerName: custName,
                AdvanceAmount: remainingBalance,
                AdvanceDate: advInv.CreatedAt,
                ClosingDate: chain.Max(i => i.CreatedAt),
                ProcessedInvoicesCount: chain.Count(i => i.InvoiceType == Domain.Enums.InvoiceType.AdvanceInvoice),
                ClosedAt: col.SdcDateTime ?? col.CreatedAt
            ));
        }

        if (!string.IsNullOrWhiteSpace(query.SearchTerm))
        {
            // The trimmed term is matched case-insensitively against the customer name and the
            // anchor number, and null names never match.
            var lowerasd = query.SearchTerm.Trim();
            allCollections = allCollections.Where(c =>
                (c.CustomerName?.Contains(lowerasd, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (c.AnchorInvoiceNumber?.Contains(lowerasd, StringComparison.OrdinalIgnoreCase) ?? false)
            ).ToList();
        }

        // Sorting runs after filtering, newest anchor CreatedAt first.
        return allCollections.OrderByDescending(c => c.AdvanceDate).ToList();
    }
}
