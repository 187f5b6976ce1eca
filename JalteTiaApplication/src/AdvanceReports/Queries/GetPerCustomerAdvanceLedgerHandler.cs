/*
 * Lists one customer's advance documents in creation order, each tagged with the chain it belongs
 * to. Down payments without a referent are chain roots. Referencing refunds, collections and
 * further down payments take the root of the document they point to, and this repeats until no new
 * link resolves.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.AdvanceReports.Queries;

public class GetPerCustomerAdvanceLedgerHandler : IRequestHandler<GetPerCustomerAdvanceLedgerQuery, List<AdvanceLedgerEntry>>
{
    private readonly IJalteTiaDbContext _db;
    public GetPerCustomerAdvanceLedgerHandler(IJalteTiaDbContext dbContext) => _db = dbContext;

    public async Task<List<AdvanceLedgerEntry>> Handle(GetPerCustomerAdvanceLedgerQuery query, CancellationToken cancellationToken)
    {
        var invoices = await _db.FiscalInvoices
            .Where(i => i.CustomerId == query.CustomerId && (i.InvoiceType == InvoiceType.DownPayment || ((i.InvoiceType == InvoiceType.AdvanceRefund || i.TransactionType == TransactionType.AdvanceCollection) && i.ReferentDocumentNumber != null)))
            .OrderBy(i => i.CreatedAt)
            .ToListAsync(cancellationToken);

        // Build adjacency: invoice number -> root advance number
        var invoiceToRoot = new Dictionary<string, string>();
        foreach (var inv in invoices.Where(i => i.InvoiceType == InvoiceType.DownPayment && i.ReferentDocumentNumber == null))
        {
            // Each anchor advance is its own root; an advance referencing another joins the
            // earlier chain below.
            invoiceToRoot[inv.InvoiceNumber!] = inv.InvoiceNumber!;
        }

        // Resolve chains: invoices that reference an advance or a prior chain member
        bool changed;
        // Repeats because a member may be checked before the document it references is resolved:
        // if C1 references R1 and R1 references A1 but C1 is checked first, one pass maps R1 to
        // A1, the next maps C1, and a pass with no change ends the loop.
        do
        {
            changed = false;
            // Invoices already mapped are skipped, so each pass can only add entries and the loop
            // stops once a pass adds none.
            foreach (var inv in invoices.Where(i => i.ReferentDocumentNumber != null && !invoiceToRoot.ContainsKey(i.InvoiceNumber!)))
            {
                if (inv.ReferentDocumentNumber != null && invoiceToRoot.TryGetValue(inv.ReferentDocumentNumber, out var rootNo))
                {
                    invoiceToRoot[inv.InvoiceNumber!] = rootNo;
                    changed = true;
                }
            }
        } while (changed);

        // An entry whose referent never resolved, for example because that document is not in the
        // loaded set, uses its own number as ChainId. CreditedAmountDZD is filled only for
        // refunds.
        var ledger = invoices
            .Select(inv => new AdvanceLedgerEntry
            {
                ChainId = invoiceToRoot.TryGetValue(inv.InvoiceNumber, out var root) ? root : inv.InvoiceNumber,
                InvoiceNumber = inv.InvoiceNumber,
                InvoiceType = inv.InvoiceType,
                IssueDate = inv.CreatedAt,
                TotalAmountDZD = inv.TotalAmount,
                TotalHTAmountDZD = inv.AmountWithoutVat,
                TotalTVAmountDZD = inv.VatAmount,
                CreditedAmountDZD = inv.InvoiceType == InvoiceType.AdvanceRefund ? inv.TotalAmount : null,
                ReferentDocumentNumber = inv.ReferentDocumentNumber,
            })
            .ToList();

        return ledger;
    }
}
