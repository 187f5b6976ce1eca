namespace JalteTia.Application.Advance.Internal;

using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;

public static class AdvanceChainWalker
{
    public static async Task<List<FiscalInvoice>> WalkAsync(IJalteTiaDbContext dbContext, string anchorInvoiceNumber, CancellationToken cancellationToken)
    {
        // The anchor must be an advance invoice with no referent document (as
        // OpenAdvanceCollection stores it); a missing anchor throws rather than returning an empty
        // chain.
        var anchor = await dbContext.FiscalInvoices
            .FirstOrDefaultAsync(x => x.InvoiceNumber == anchorInvoiceNumber && x.InvoiceType == InvoiceType.Advance && x.ReferentDocumentNumber == null, cancellationToken)
            ?? throw new InvalidOperationException($"Anchor advance invoice {anchorInvoiceNumber} was not found.");

        var chain = new List<FiscalInvoice>(1) { anchor };
        var next = anchor.InvoiceNumber;
        while (next is not null)
        {
            // Only the first row whose ReferentDocumentNumber matches is followed, so a document
            // referred to by several rows yields one branch. A cycle of references would loop
            // until cancelled.
            var doc = await dbContext.FiscalInvoices
                .FirstOrDefaultAsync(x => x.ReferentDocumentNumber == next, cancellationToken);
            if (doc is null)
            {
                break;
            }
            chain.Add(doc);
            next = doc.InvoiceNumber;
        }

        return chain;
    }

    /// <summary>
    /// An empty chain is never closed; otherwise only the last document decides: the final
    /// invoice FinalizeAdvanceCollection stores carries TransactionType.AdvanceCollection.
    /// </summary>
    public static bool IsClosed(IReadOnlyList<FiscalInvoice> chain) =>
        chain.Count > 0 && chain[^1].TransactionType == TransactionType.AdvanceCollection;
}
