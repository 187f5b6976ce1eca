using JalteTia.Application.Advance.Internal;
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Advance.Queries;

public class ListOpenAdvanceCollectionsHandler : IRequestHandler<ListOpenAdvanceCollectionsQuery, List<AdvanceCollectionSummary>>
{
    private readonly IJalteTiaDbContext _dbContext;
    public ListOpenAdvanceCollectionsHandler(IJalteTiaDbContext dbContext) => _dbContext = dbContext;

    public async Task<List<AdvanceCollectionSummary>> Handle(ListOpenAdvanceCollectionsQuery query, CancellationToken cancellationToken)
    {
        var invoices = await _dbContext.FiscalInvoices
            .Where(i => i.InvoiceType == InvoiceType.NCAdvance || i.InvoiceType == InvoiceType.Advance || i.TransactionType == TransactionType.AdvanceCollection)
            .ToListAsync(cancellationToken);

        var advances = invoices.Where(i => i.InvoiceType == InvoiceType.Advance).ToList();
        var linkedOriginals = GetLinkedOriginalInvoiceNumbers(invoices);
        var result = new List<AdvanceCollectionSummary>();
        var customers = await _dbContext.Customers
            .Where(c => advances.Select(i => i.CustomerId).Contains(c.Id))
            .ToDictionaryAsync(c => c.Id, c => c.Name, cancellationToken);

        foreach (var advance in advances)
        {
            // An advance reached by following the chain forward from an earlier invoice is not an
            // anchor, so each collection is listed once rather than once per advance in it; a
            // chain closed by its final invoice is not open.
            if (linkedOriginals.Contains(advance.InvoiceNumber)) continue;
            var chain = GetChain(invoices, advance);
            if (AdvanceChainWalker.IsClosed(chain)) continue;
            var billedAmount = chain.Where(i => i.InvoiceType == InvoiceType.NormalBill || i.InvoiceType == InvoiceType.NormalReturn || i.InvoiceType == InvoiceType.NCAdvance).Sum(i => i.TotalAmount);
            var collectedAmount = chain.Where(i => i.InvoiceType == InvoiceType.Advance || i.InvoiceType == InvoiceType.FinalBill).Sum(i => i.TotalAmount);
            var customerName = advance.CustomerId.HasValue && customers.TryGetValue(advance.CustomerId.Value, out var name) ? name : null;
            // The balance is collected minus billed; e.g. 500 in advances against a 200 advance
            // refund gives 300. Last activity is the newest CreatedAt in the chain. The count
            // includes only invoices that already carry a fiscal number.
            result.Add(new AdvanceCollectionSummary(advance.InvoiceNumber, advance.CustomerId, customerName, collectedAmount - billedAmount, advance.CreatedAt, chain.Max(i => i.CreatedAt), chain.Count(i => !string.IsNullOrWhiteSpace(i.InvoiceNumber)), null));
        }

        if (!string.IsNullOrWhiteSpace(query.SearchTerm))
        {
            var term = query.SearchTerm.Trim();
            // A null customer name or id is matched as empty text, so it never matches a non-blank
            // term.
            result = result.Where(x => x.AnchorInvoiceNumber.Contains(term, StringComparison.OrdinalIgnoreCase) || (x.CustomerName ?? string.Empty).Contains(term, StringComparison.OrdinalIgnoreCase) || (x.CustomerId?.ToString() ?? string.Empty).Contains(term, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        return result.OrderByDescending(x => x.AdvanceDate).ToList();
    }

    private static HashSet<string> GetLinkedOriginalInvoiceNumbers(List<FiscalInvoice> invoices)
    {
        // When several invoices name the same referent, only the first one loaded is followed, as
        // in GetChain.
        var byOriginalInvoiceNumber = invoices.Where(i => !string.IsNullOrEmpty(i.ReferentDocumentNumber)).GroupBy(i => i.ReferentDocumentNumber!).ToDictionary(g => g.Key, g => g.First());
        var linked = new HashSet<string>();
        foreach (var invoice in invoices.Where(i => !string.IsNullOrWhiteSpace(i.InvoiceNumber)))
        {
            var current = invoice.InvoiceNumber;
            // This follows the chain forward, from an invoice to the one that names it as its
            // referent; the advance reached that way is linked.
            while (current != null && byOriginalInvoiceNumber.TryGetValue(current, out var next))
            {
                if (next.InvoiceType == InvoiceType.Advance) { linked.Add(next.InvoiceNumber!); break; }
                current = next.InvoiceNumber;
            }
        }
        return linked;
    }

    /// <summary>
    /// The chain always starts with the advance itself, so the Max and Count calls on it never see
    /// an empty list.
    /// </summary>
    private static List<FiscalInvoice> GetChain(List<FiscalInvoice> invoices, FiscalInvoice advance)
    {
        var chain = new List<FiscalInvoice> { advance };
        var currentNumber = advance.InvoiceNumber;
        while (currentNumber != null)
        {
            // Only the first invoice naming the current one as its referent is taken; any others
            // are left out of the chain.
            var child = invoices.FirstOrDefault(i => i.ReferentDocumentNumber == currentNumber);
            if (child == null) break;
            chain.Add(child);
            currentNumber = child.InvoiceNumber;
        }
        return chain;
    }
}
