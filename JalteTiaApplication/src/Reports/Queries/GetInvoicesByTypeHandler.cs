/*
 * Counts non-draft fiscal invoices created in a date range and sums their totals for each pair of
 * invoice type and transaction type, sorted by both.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Reports.Queries;

public class GetInvoicesByTypeHandler
    : IRequestHandler<GetInvoicesByTypeQuery, List<InvoiceTypeBreakdownDto>>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetInvoicesByTypeHandler(IJalteTiaDbContext dbContext)
        => _dbContext = dbContext;

    public async Task<List<InvoiceTypeBreakdownDto>> Handle(
        GetInvoicesByTypeQuery query, CancellationToken cancellationToken)
    {
        // Using the next midnight with < includes all of DateTo's day, so a DateTo of 5 March
        // 14:00 becomes 6 March 00:00.
        var dateTo = query.DateTo.Date.AddDays(1);

        var invoices = await _dbContext.FiscalInvoices
            .Where(i =>
                i.CreatedAt >= query.DateFrom &&
                i.CreatedAt < dateTo &&
                i.Status != InvoiceStatus.Draft)  // вљ пёЏ Status, NIE DocumentStatus
            .ToListAsync(cancellationToken);

        // Grouping runs in memory after ToListAsync, so every matching invoice row is loaded
        // first.
        return invoices
            .GroupBy(i => new { i.InvoiceType, i.TransactionType })
            .Select(g => new InvoiceTypeBreakdownDto(
                g.Key.InvoiceType,
                g.Key.TransactionType,
                g.Count(),
                g.Sum(i => i.TotalAmount)))
            .OrderBy(r => r.InvoiceType)
            .ThenBy(r => r.TransactionType)
            .ToList();
    }
}
