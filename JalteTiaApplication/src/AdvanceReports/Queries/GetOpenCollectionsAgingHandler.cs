/*
 * Sorts unsettled advance chains into age buckets and sums their open amounts. Each advance
 * invoice that refers to no document starts a chain. The chain follows, one step at a time, the
 * invoice that refers to the last one's number. A chain that reaches an advance-collection invoice
 * counts as settled. Every other chain is weighed by age and open balance.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.AdvanceReports.Queries;

public class GetOpenCollectionsAgingHandler : IRequestHandler<GetOpenCollectionsAgingQuery, OpenCollectionsAgingDto>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetOpenCollectionsAgingHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<OpenCollectionsAgingDto> Handle(GetOpenCollectionsAgingQuery query, CancellationToken cancellationToken)
    {
        // All matching invoices are loaded into memory, and the chain walk below looks them up
        // there.
        var invoices = await _dbContext.FiscalInvoices
            .Where(i => i.InvoiceType == InvoiceType.Advance || i.InvoiceType == InvoiceType.AdvanceRefund || i.TransactionType == TransactionType.AdvanceCollection)
            .ToListAsync(cancellationToken);

        // Diccionario para búsqueda rápida: documento referido -> factura que lo refiere
        var map = invoices
            .Where(i => !string.IsNullOrEmpty(i.ReferentDocumentNumber))
            .GroupBy(i => i.ReferentDocumentNumber!)
            .ToDictionary(g => g.Key, g => g.First());

        // One count and one running amount per age range; both are filled only by unsettled
        // chains.
        int bucket0To7 = 0, bucket8To30 = 0, bucket31To90 = 0, bucketOver90 = 0;
        decimal amount0To7 = 0, amount8To30 = 0, amount31To90 = 0, amountOver90 = 0;

        var now = DateTime.UtcNow;
        // Each advance invoice with no referent document anchors one chain.
        var creditNotes = invoices.Where(i => i.InvoiceType == InvoiceType.Advance && i.ReferentDocumentNumber == null);

        foreach (var c in creditNotes)
        {
            var chain = new List<FiscalInvoice> { c };
            string? target = c.InvoiceNumber;
            bool isSettled = false;

            // The walk ends at a missing link or a settling invoice. It also ends when an invoice
            // already in the chain comes back, so a reference loop cannot run forever.
            while (target != null && map.TryGetValue(target, out var parent) && !chain.Contains(parent))
            {
                chain.Add(parent);
                // Reaching the final invoice marks the chain settled, and it is left out of every
                // group.
                if (parent.TransactionType == TransactionType.AdvanceCollection)
                {
                    isSettled = true;
                    break;
                }
                target = parent.InvoiceNumber;
            }

            if (!isSettled)
            {
                // Advances add and refunds subtract, so a chain with a 100 advance and a 30 refund
                // is 70 open.
                decimal openAmount = chain.Where(x => x.InvoiceType == InvoiceType.Advance).Sum(x => x.TotalAmount) 
                                   - chain.Where(x => x.InvoiceType == InvoiceType.AdvanceRefund).Sum(x => x.TotalAmount);
                
                // The age runs from the oldest date in the chain, the anchor's.
                var rootSaleDate = chain.Min(x => x.CreatedAt);
                // The cast truncates, so 7.9 days counts as 7 and falls in the first bucket, while
                // a future date gives a negative value that lands there too.
                var daysOverdue = (int)(now - rootSaleDate).TotalDays;

                if (daysOverdue <= 7) { bucket0To7++; amount0To7 += openAmount; }
                else if (daysOverdue <= 30) { bucket8To30++; amount8To30 += openAmount; }
                else if (daysOverdue <= 90) { bucket31To90++; amount31To90 += openAmount; }
                else { bucketOver90++; amountOver90 += openAmount; }
            }
        }

        // Counts and amounts are passed in pairs, from the youngest bucket to the oldest.
        return new OpenCollectionsAgingDto(
            bucket0To7, amount0To7,
            bucket8To30, amount8To30,
            bucket31To90, amount31To90,
            bucketOver90, amountOver90);
    }
}
