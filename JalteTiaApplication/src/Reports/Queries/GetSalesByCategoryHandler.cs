/*
 * Builds a per-category sales report for completed sales in a date range, counting only sales that
 * have an authorized sale-type fiscal invoice that is not a debit, credit or dispatch-guide
 * document. Sales, invoices and sale items are loaded in turn, each query filtered by ids from the
 * one before. Products and categories are then loaded whole and joined in memory, and items are
 * grouped by category name.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Reports.Queries;
using MediatR;

namespace JalteTia.Application.Reports.Queries;

public class GetSalesByCategoryHandler : IRequestHandler<GetSalesByCategoryQuery, List<CategorySalesDto>>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetSalesByCategoryHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<CategorySalesDto>> Handle(
        GetSalesByCategoryQuery query, CancellationToken cancellationToken)
    {
        // DateTo is treated as inclusive: any time on that day becomes midnight of the next day,
        // used as an exclusive bound, while DateFrom is compared as given.
        var dateTo = query.DateTo.Date.AddDays(1);

        var sales = await _dbContext.Sales
            .Where(s => s.Status == SaleStatus.Completed
                && s.CreatedAt >= query.DateFrom
                && s.CreatedAt < dateTo)
            .ToListAsync(cancellationToken);

        var saleIds = sales.Select(s => s.Id).ToList();
        // Returning early skips the invoice query when no sale matched.
        if (saleIds.Count == 0) return new List<CategorySalesDto>();

        var invoices = await _dbContext.FiscalInvoices
            .Where(f => f.SaleId.HasValue
                && saleIds.Contains(f.SaleId.Value)
                && f.TransactionType == TransactionType.Sale
                && f.InvoiceType != JalteTia.Domain.Enums.InvoiceType.Debit
                && f.InvoiceType != JalteTia.Domain.Enums.InvoiceType.Credit
                && f.InvoiceType != JalteTia.Domain.Enums.InvoiceType.DispatchGuide
                && f.Status == InvoiceStatus.Authorized)
            .ToListAsync(cancellationToken);

        // A sale with several qualifying invoices collapses to one id.
        var invoicedSaleIds = invoices
            .Select(f => f.SaleId!.Value)
            .ToHashSet();

        if (invoicedSaleIds.Count == 0) return new List<CategorySalesDto>();

        var items = await _dbContext.SaleItems
            .Where(si => invoicedSaleIds.Contains(si.SaleId))
            .ToListAsync(cancellationToken);

        // Load products with their category
        var products = await _dbContext.Products.ToListAsync(cancellationToken);

        var categories = await _dbContext.Categories.ToListAsync(cancellationToken);

        var productCategoryMap = products.ToDictionary(p => p.Id, p => p.CategoryId);
        var categoryNameMap = categories.ToDictionary(c => c.Id, c => c.Name);

        var grouped = items
            .GroupBy(i =>
            {
                // An item with no product id is looked up under key 0. A missing product, null or
                // non-positive category id, or unknown category all fall into "Sin Categoria".
                // Categories that share a name merge into one row.
                var catId = productCategoryMap.GetValueOrDefault(i.ProductId ?? 0);
                return catId > 0 ? categoryNameMap.GetValueOrDefault(catId.Value, "Sin Categoria") : "Sin Categoria";
            })
            .Select(g => new CategorySalesDto(
                g.Key,
                g.Sum(i => i.Quantity),
                g.Sum(i => i.LineTotal)))
            .OrderByDescending(c => c.Revenue)
            .ToList();

        return grouped;
    }
}
