using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.AdvanceReports.Queries;

// Istorija zatvaranja računa.
// Lanac se prati od avansa preko ReferentDocumentNumber do konačne fakture, te se
// računa razlika u danima.
public class GetClosedCollectionsHistoryHandler : IRequestHandler<GetClosedCollectionsHistoryQuery, List<ClosedCollectionRow>>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetClosedCollectionsHistoryHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<ClosedCollectionRow>> Handle(GetClosedCollectionsHistoryQuery query, CancellationToken cancellationToken)
    {
        // All advances, advance refunds and final invoices are loaded once, so the chain walk below
        // needs no further queries.
        var allInvoices = await _dbContext.FiscalInvoices
            .Where(x => x.InvoiceType == InvoiceType.Advance || x.InvoiceType == InvoiceType.AdvanceRefund || x.TransactionType == TransactionType.AdvanceCollection)
            .ToListAsync(cancellationToken);

        // Keyed by the document each invoice refers to, so the walk goes forward from the anchor.
        // When several refer to one number, only the first one loaded is kept.
        var invoicesByNumber = allInvoices
            .Where(x => x.ReferentDocumentNumber is not null)
            .GroupBy(x => x.ReferentDocumentNumber!)
            .ToDictionary(g => g.Key, g => g.First());

        var customerNames = await _dbContext.Customers.ToDictionaryAsync(x => x.Id, x => x.Name, cancellationToken);

        var rows = new List<ClosedCollectionRow>();
        foreach (var credit in allInvoices.Where(x => x.InvoiceType == InvoiceType.Advance && x.ReferentDocumentNumber == null))
        {
            var chain = new List<FiscalInvoice> { credit };
            var cursor = credit.InvoiceNumber;
            FiscalInvoice? relevantInvoice = null;
            // The walk stops at the final invoice, or when the current number has no match in the
            // lookup.
            while (cursor != null && invoicesByNumber.TryGetValue(cursor, out var link))
            {
                chain.Add(link);
                if (link.TransactionType == TransactionType.AdvanceCollection)
                {
                    relevantInvoice = link;
                    break;
                }
                cursor = link.InvoiceNumber;
            }

            // An advance that never reaches a final invoice is left out of the report.
            if (relevantInvoice is null) continue;

            var issueDate = credit.CreatedAt;
            // The fiscal timestamp is preferred, with the creation time as the fallback.
            var closureDate = relevantInvoice.SdcDateTime ?? relevantInvoice.CreatedAt;

            if (query.From.HasValue && closureDate < query.From.Value) continue;
            // The upper bound covers the whole To day: To = 10 March keeps a closure at 10 March
            // 23:59.
            if (query.To.HasValue && closureDate >= query.To.Value.AddDays(1)) continue;

            var sumCredit = chain.Where(x => x.InvoiceType == InvoiceType.Advance).Sum(x => x.TotalAmount);
            var sumStorno = chain.Where(x => x.InvoiceType == InvoiceType.AdvanceRefund).Sum(x => x.TotalAmount);
            var totalAmount = sumCredit - sumStorno;
            // For example, an invoice of 1000 against 600 net paid leaves 400.
            var outstandingBalance = relevantInvoice.TotalAmount - totalAmount;
            var customerName = credit.CustomerId.HasValue && customerNames.TryGetValue(credit.CustomerId.Value, out var name) ? name : "(nepoznat)";

            rows.Add(new ClosedCollectionRow(
                credit.InvoiceNumber!, credit.CustomerId, customerName,
                issueDate, closureDate, (int)(closureDate - issueDate).TotalDays,
                totalAmount, relevantInvoice.TotalAmount, outstandingBalance));
        }

        return rows.OrderByDescending(x => x.ClosedAt).ToList();
    }
}
