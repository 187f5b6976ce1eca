/*
 * Builds a per-product sales report for a date range: completed sales are narrowed to those with
 * an active sale invoice, whose line items are totalled by product name. Each query passes sale
 * ids to the next, and an empty result at either step returns an empty list.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Reports.Queries;

public class GetSalesByProductHandler : IRequestHandler<GetSalesByProductQuery, List<ProductSalesDto>>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetSalesByProductHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<ProductSalesDto>> Handle(GetSalesByProductQuery query, CancellationToken cancellationToken)
    {
        // Taking the date part plus one day gives an exclusive upper bound that covers all of
        // DateTo; e.g. 5 March 14:00 becomes 6 March 00:00.
        var dateTo = query.DateTo.Date.AddDays(1);

        var completedSaleIds = (await _dbContext.Sales
            .Where(s => s.Status == SaleStatus.Completed && s.CreatedAt >= query.DateFrom && s.CreatedAt < dateTo)
            .ToListAsync(cancellationToken))
            .Select(s => s.Id)
            .ToList();

        if (completedSaleIds.Count == 0)
            return new List<ProductSalesDto>();

        // Cancellation, credit-note and copy invoices don't count, so only an active primary sale
        // invoice qualifies a sale.
        var activeInvoiceSaleIds = (await _dbContext.FiscalInvoices
            .Where(fi => fi.SaleId.HasValue && completedSaleIds.Contains(fi.SaleId.Value)
                && fi.TransactionType == TransactionType.Sale
                && fi.InvoiceType != InvoiceType.Cancellation
                && fi.InvoiceType != InvoiceType.CreditNote
                && fi.InvoiceType != InvoiceType.Copy
                && fi.Status == InvoiceStatus.Active)
            .ToListAsync(cancellationToken))
            .Select(fi => fi.SaleId!.Value)
            .ToHashSet();

        if (activeInvoiceSaleIds.Count == 0)
            return new List<ProductSalesDto>();

        var items = await _dbContext.SaleItems
            .Where(i => activeInvoiceSaleIds.Contains(i.SaleId))
            .ToListAsync(cancellationToken);

        // Items sharing a product name merge into one row, and rows are ordered highest revenue
        // first.
        return items
            .GroupBy(i => i.ProductName)
            .Select(g => new ProductSalesDto(
                g.Key,
                g.Sum(x => x.Quantity),
                g.Sum(x => x.LineTotal)))
            .OrderByDescending(p => p.Revenue)
            .ToList();
    }
}
