/*
 * Builds a ranked list of best-selling products for a date range. Completed sales in the range are
 * narrowed to those with a fiscalized sale invoice of a counted type, and their items are then
 * grouped and ranked by revenue. If either filter leaves nothing, the handler returns an empty
 * list early.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Reports.Queries;

public class GetTopSellersHandler : IRequestHandler<GetTopSellersQuery, List<TopSellerDto>>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetTopSellersHandler(IJalteTiaDbContext dbContext) => _dbContext = dbContext;

    public async Task<List<TopSellerDto>> Handle(GetTopSellersQuery query, CancellationToken cancellationToken)
    {
        // Truncating to midnight and adding a day makes the exclusive bound cover all of DateTo;
        // for example, 5 March 14:00 becomes 6 March 00:00.
        var dateTo = query.DateTo.Date.AddDays(1);

        var saleIds = (await _dbContext.Sales
            .Where(s => s.Status == SaleStatus.Completed && s.CreatedAt >= query.DateFrom && s.CreatedAt < dateTo)
            .ToListAsync(cancellationToken)).Select(s => s.Id).ToList();

        if (saleIds.Count == 0)
            return [];

        // Training, pro forma and advance invoices are excluded. The HashSet collapses a sale with
        // several matching invoices into one id.
        var livePosIds = (await _dbContext.FiscalInvoices
            .Where(fi => fi.SaleId.HasValue
                && saleIds.Contains(fi.SaleId.Value)
                && fi.TransactionType == TransactionType.Sale
                && fi.InvoiceType != InvoiceType.Training
                && fi.InvoiceType != InvoiceType.ProForma
                && fi.InvoiceType != InvoiceType.Advance
                && fi.Status == InvoiceStatus.Fiscalized)
            .ToListAsync(cancellationToken)).Select(fi => fi.SaleId!.Value).ToHashSet();

        if (livePosIds.Count == 0)
            return [];

        // Only items of sales that passed the invoice filter are loaded.
        var items = await _dbContext.SaleItems
            .Where(si => livePosIds.Contains(si.SaleId))
            .ToListAsync(cancellationToken);

        // Items are grouped by product name, so differently named lines never merge; revenue is
        // the sum of the line totals.
        return items
            .GroupBy(si => si.ProductName)
            .Select(g => new
            {
                Name = g.Key,
                Qty = g.Sum(x => x.Quantity),
                Revenue = g.Sum(x => x.LineTotal)
            })
            .OrderByDescending(x => x.Revenue)
            .Take(query.Limit)
            .Select((x, i) => new TopSellerDto(i + 1, x.Name, x.Qty, x.Revenue))
            .ToList();
    }
}
