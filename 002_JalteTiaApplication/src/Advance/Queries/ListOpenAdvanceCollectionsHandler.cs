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
            .Where(i => i.InvoiceType == InvoiceType.NCAdvance || i.InvoiceType == InvoiceType.Advance)
            .ToListAsync(cancellationToken);

        var advances = invoices.Where(i => i.InvoiceType == InvoiceType.Advance).ToList();
        var linkedOriginals = GetLinkedOriginalInvoiceNumbers(invoices);
        var result = new List<AdvanceCollectionSummary>();
        var customers = await _dbContext.Customers
            .Where(c => advances.Select(i => i.CustomerId).Contains(c.Id))
            .ToDictionaryAsync(c => c.Id, c => c.Name, cancellationToken);

        foreach (var advance in advances)
        {
            // An advance is skipped when following its linked invoices forward reaches another
            // Advance, so each collection is listed once rather than once per advance in it.
            if (linkedOriginals.Contains(advance.InvoiceNumber)) continue;
            var chain = GetChain(invoices, advance);
            var billedAmount = chain.Where(i => i.InvoiceType == InvoiceType.NormalBill || i.InvoiceType == InvoiceType.NormalReturn || i.InvoiceType == InvoiceType.NCAdvance).Sum(i => i.TotalAmount);
            var collectedAmount = chain.Where(i => i.InvoiceType == InvoiceType.Advance || i.InvoiceType == InvoiceType.FinalBill || i.InvoiceType == InvoiceType.FinalReturn).Sum(i => i.TotalAmount);
            var customerName = advance.CustomerId.HasValue && customers.TryGetValue(advance.CustomerId.Value, out var name) ? name : null;
            // The balance is billed minus collected; e.g. 500 billed against a 300 advance gives
            // 200. Last activity is the newest CreatedAt in the chain. The count includes only
            // invoices that require FBR and already carry an FBR number.
            result.Add(new AdvanceCollectionSummary(advance.InvoiceNumber, advance.CustomerId, customerName, billedAmount - collectedAmount, advance.CreatedAt, chain.Max(i => i.CreatedAt), chain.Count(i => i.RequiresFBR == true && !string.IsNullOrWhiteSpace(i.FBRInvoiceNumber)), null));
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
        // When several invoices name the same original, only the first one loaded is followed, as
        // in GetChain.
        var byOriginalInvoiceNumber = invoices.Where(i => !string.IsNullOrEmpty(i.OriginalInvoiceNumber)).GroupBy(i => i.OriginalInvoiceNumber!).ToDictionary(g => g.Key, g => g.First());
        var linked = new HashSet<string>();
        foreach (var invoice in invoices.Where(i => !string.IsNullOrWhiteSpace(i.InvoiceNumber)))
        {
            var current = invoice.InvoiceNumber;
            // This follows the chain forward, from an invoice to the one that names it as its
            // original.
            while (current != null && byOriginalInvoiceNumber.TryGetValue(current, out var next))
            {
                if (next.InvoiceType == InvoiceType.Advance) { linked.Add(invoice.InvoiceNumber!); break; }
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
            // Only the first invoice naming the current one as its original is taken; any others
            // are left out of the chain.
            var child = invoices.FirstOrDefault(i => i.OriginalInvoiceNumber == currentNumber);
            if (child == null) break;
            chain.Add(child);
            currentNumber = child.InvoiceNumber;
        }
        return chain;
    }
}
