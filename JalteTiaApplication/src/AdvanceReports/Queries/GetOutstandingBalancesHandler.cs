/*
 * Reports, per customer, the down-payment chains that no advance-collection invoice has closed
 * yet. One query loads every down payment, advance refund and advance-collection invoice, and a
 * lookup then links each document number to an invoice that references it. Each chain is followed
 * forward from its unreferenced down payment. Each open chain adds its balance, taxable amount and
 * start date to a per-customer total, and the totals are returned sorted by balance, largest
 * first.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.AdvanceReports.Queries;

public class GetOutstandingBalancesHandler : IRequestHandler<GetOutstandingBalancesQuery, List<OutstandingBalanceDto>>
{
    private readonly IJalteTiaDbContext _db;
    public GetOutstandingBalancesHandler(IJalteTiaDbContext dbContext) => _db = dbContext;

    public async Task<List<OutstandingBalanceDto>> Handle(GetOutstandingBalancesQuery query, CancellationToken cancellationToken)
    {
        // Load the advances and advance refunds together with the final invoices that may settle them
        var allAdvances = await _db.FiscalInvoices
            .Where(i => i.InvoiceType == InvoiceType.DownPayment || i.InvoiceType == InvoiceType.AdvanceRefund || i.TransactionType == TransactionType.AdvanceCollection)
            .ToListAsync(cancellationToken);

        // Map each referenced document number to the first invoice that references it
        var settlements = allAdvances.Where(i => i.ReferentDocumentNumber != null)
            .GroupBy(i => i.ReferentDocumentNumber!)
            .ToDictionary(g => g.Key, g => g.First());

        // All customer names are loaded into memory once, so the result mapping below needs no
        // further queries; a customer id missing from this map gets a null name.
        var customersMap = await _db.Customers.ToDictionaryAsync(c => c.Id, c => c.Name, cancellationToken);

        // Walk chains forward; an advance is settled once its chain reaches a final invoice
        var now = DateTime.UtcNow;
        // Keyed by the nullable CustomerId, so anchors without a customer are pooled under a null
        // key.
        var dtoMap = new Dictionary<int?, (int Qty, decimal Balance, decimal UnsettledTaxable, DateTime Earliest)>();
        foreach (var adv in allAdvances.Where(i => i.InvoiceType == InvoiceType.DownPayment && i.ReferentDocumentNumber == null))
        {
            var chain = new List<FiscalInvoice> { adv };
            var inv = adv.InvoiceNumber;
            var settled = false;
            // Only one successor per document number is followed; when several invoices reference
            // the same number, the one kept by First above is used and the others are never
            // visited.
            while (inv != null && settlements.TryGetValue(inv, out var settlement))
            {
                chain.Add(settlement);
                if (settlement.TransactionType == TransactionType.AdvanceCollection)
                {
                    settled = true;
                    break;
                }
                inv = settlement.InvoiceNumber;
            }
            // Example: down payment A1 of 1000 and refund R1 of 300 referencing A1 give chain [A1,
            // R1] and a balance of 700; if an advance-collection invoice referenced R1, the chain
            // would be skipped here instead.
            if (settled) continue;

            // Sums every down payment in the chain less its advance refunds; only chains are walked
            // from their anchor, so no advance is counted twice.
            var balance = chain
                .Where(i => i.InvoiceType == InvoiceType.DownPayment)
                .Sum(i => i.TotalAmount) - chain.Where(i => i.InvoiceType == InvoiceType.AdvanceRefund).Sum(i => i.TotalAmount);
            var unsettledTaxable = chain
                .Where(i => i.InvoiceType == InvoiceType.DownPayment)
                .Sum(i => i.HTAmountExchangeCurrency);

            var cid = adv.CustomerId;
            if (dtoMap.TryGetValue(cid, out var dtoVal))
            {
                // Earliest keeps the oldest CreatedAt among the customer's open anchors only, not
                // the dates of later chain members.
                dtoMap[cid] = (dtoVal.Qty + 1, dtoVal.Balance + balance, dtoVal.UnsettledTaxable + unsettledTaxable, adv.CreatedAt < dtoVal.Earliest ? adv.CreatedAt : dtoVal.Earliest);
            }
            else
            {
                dtoMap[cid] = (1, balance, unsettledTaxable, adv.CreatedAt);
            }
        }

        // DaysOutstanding is whole days, truncated, from the earliest anchor to the UTC time
        // captured before the loop, so 2.9 days becomes 2.
        return dtoMap.Select(kvp => new OutstandingBalanceDto
        {
            CustomerId = kvp.Key,
            CustomerName = kvp.Key != null && customersMap.TryGetValue(kvp.Key.Value, out var name) ? name : null,
            AdvancesCount = kvp.Value.Qty,
            TotalBalanceDZD = kvp.Value.Balance,
            TotalUnsettledHTAmountDZD = kvp.Value.UnsettledTaxable,
            EarliestAdvanceDate = kvp.Value.Earliest,
            DaysOutstanding = (int)(now - kvp.Value.Earliest).TotalDays
        }).OrderByDescending(d => d.TotalBalanceDZD).ToList();
    }
}
