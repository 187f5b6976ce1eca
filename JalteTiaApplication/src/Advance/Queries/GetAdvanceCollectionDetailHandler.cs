using JalteTia.Application.Advance.Internal;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Advance.Queries;

/// <summary>
/// Assembles the AdvanceCollectionDetail window payload:
///   - Walk the SCD chain.
///   - Build the summary (RemainingAmount = advance total - advance refund total, closure date).
///   - Flatten each chain row for the grid.
///   - Fetch the SDC-side recap for the YELLOW widgets, falling back to a recap built
///     locally from the chain.
/// </summary>
public class GetAdvanceCollectionDetailHandler
    : IRequestHandler<GetAdvanceCollectionDetailQuery, AdvanceCollectionDetail>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISdcClient _sdcClient;

    public GetAdvanceCollectionDetailHandler(
        IJalteTiaDbContext dbContext,
        ISdcClient sdcClient)
    {
        _dbContext = dbContext;
        _sdcClient = sdcClient;
    }

    public async Task<AdvanceCollectionDetail> Handle(
        GetAdvanceCollectionDetailQuery query,
        CancellationToken cancellationToken)
    {
        var chain = await AdvanceChainWalker.WalkAsync(
            _dbContext, query.AnchorInvoiceNumber, cancellationToken);

        // chain[0] is the anchor invoice; the walker returns the chain in order, so the last
        // element is the newest invoice.
        var anchor  = chain[0];
        var isClosed = AdvanceChainWalker.IsClosed(chain);

        // The remaining balance is advances minus advance refunds, e.g. 500 advanced and 120 + 80
        // refunded leaves 300.
        var totalAdvance = chain
            .Where(i => i.InvoiceType == InvoiceType.Advance)
            .Sum(i => i.TotalAmount);
        var totalCollected = chain
            .Where(i => i.InvoiceType == InvoiceType.AdvanceRefund)
            .Sum(i => i.TotalAmount);

        string? customerName = null;
        // A missing customer record leaves the name null rather than failing the query.
        if (anchor.CustomerId is { } custId)
        {
            var customer = await _dbContext.Customers
                .FirstOrDefaultAsync(c => c.Id == custId, cancellationToken);
            customerName = customer?.Name;
        }

        // The closure date is the last invoice's device time, or its creation time when the device
        // gave none; it stays null while the chain is open.
        var summary = new AdvanceCollectionSummary(
            anchor.InvoiceNumber,
            anchor.CustomerId,
            customerName,
            totalAdvance - totalCollected,
            anchor.CreatedAt,
            chain.Max(i => i.CreatedAt),
            chain.Count(i => i.InvoiceType == InvoiceType.AdvanceRefund),
            isClosed
                ? (chain[chain.Count - 1].SdcDateTime ?? chain[chain.Count - 1].CreatedAt)
                : (DateTime?)null);

        var rows = chain.Select((i, index) => new AdvanceChainRow(
            Position: index + 1,
            InvoiceNumber: i.InvoiceNumber,
            OriginalInvoiceType: (int)i.InvoiceType,
            TotalAmount: i.TotalAmount,
            OperatorName: i.CashierName,
            CreatedAt: i.CreatedAt,
            SdcDateTime: i.SdcDateTime)).ToList();

        // The local recap is built first so that any failed or empty fiscal-device call still
        // returns a full payload; the catch below keeps it.
        SdcAdvanceRecap sdcRecap = BuildLocalPlaceholderRecap(query.AnchorInvoiceNumber, chain, isClosed);
        try
        {
            // Any non-zero total counts as a real answer from the fiscal device; only the all-zero
            // recap falls back to the local one, so a genuine zero recap also shows the local
            // figures.
            var fetched = await _sdcClient.GetAdvanceRecapAsync(query.AnchorInvoiceNumber, cancellationToken);
            // Treat the all-zero default recap as "no SDC answer available" and fall back
            // to the local-only YELLOW recap built from the chain.
            if (fetched.TotalAdvanceSales != 0m
                || fetched.TotalAdvanceRefunds != 0m
                || fetched.FinalAmount != 0m)
            {
                sdcRecap = fetched;
            }
        }
        catch
        {
            // Keep the local recap if the SDC call fails.
        }

        return new AdvanceCollectionDetail(
            Summary: summary,
            FullChain: rows,
            SdcRecap: sdcRecap);
    }

    /// <summary>
    /// Local recap maths used when the SDC end-point gives no answer, in the same shape
    /// as the SDC response.
    /// </summary>
    private static SdcAdvanceRecap BuildLocalPlaceholderRecap(
        string anchorInvoiceNumber,
        IReadOnlyList<FiscalInvoice> chain,
        bool isClosed)
    {
        var advance = chain.Where(i => i.InvoiceType == InvoiceType.Advance).Sum(i => i.TotalAmount);
        var collected = chain.Where(i => i.InvoiceType == InvoiceType.AdvanceRefund).Sum(i => i.TotalAmount);
        // A closed chain reports the last invoice's total as the final amount; an open chain
        // reports zero.
        var finalAmount = isClosed ? chain[chain.Count - 1].TotalAmount : decimal.Zero;

        return new SdcAdvanceRecap(
            AnchorInvoiceNumber: anchorInvoiceNumber,
            FirstActivityAt: chain[0].SdcDateTime ?? chain[0].CreatedAt,
            LastActivityAt: chain.Max(i => i.SdcDateTime ?? i.CreatedAt),
            TotalAdvanceSales: advance,
            TotalAdvanceRefunds: collected,
            FinalAmount: finalAmount,
            IsClosed: isClosed);
    }
}
