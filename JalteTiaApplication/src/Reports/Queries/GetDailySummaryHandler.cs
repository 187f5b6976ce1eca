/*
 * Builds per-day totals of fiscal invoices over a date range. The database returns normal,
 * non-void invoices from DateFrom through the whole of DateTo. They are then grouped in memory by
 * calendar day into one summary per day, ordered by date. Days without invoices get no entry.
 */
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Reports.Queries;

public class GetDailySummaryHandler : IRequestHandler<GetDailySummaryQuery, List<DailySummaryDto>>
{
    private readonly Common.Interfaces.IJalteTiaDbContext _dbContext;

    public GetDailySummaryHandler(Common.Interfaces.IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<DailySummaryDto>> Handle(GetDailySummaryQuery query, CancellationToken cancellationToken)
    {
        // Truncating and adding a day makes an exclusive bound covering all of DateTo. A DateTo at
        // 15:30 becomes the next midnight. DateFrom keeps its time of day.
        var endDate = query.DateTo.Date.AddDays(1);

        var invoices = await _dbContext.FiscalInvoices
            .Where(i => i.CreatedAt >= query.DateFrom
                        && i.CreatedAt < endDate
                        && i.InvoiceType == InvoiceType.Normal
                        && i.Status != InvoiceStatus.Void)
            .ToListAsync(cancellationToken);

        // Count includes every invoice of the day, but only Sale and Refund types are summed. For
        // example, sales of 100 and 40 plus a 30 refund give 140, 30 and net 110.
        var summaries = invoices
            .GroupBy(i => i.CreatedAt.Date)
            .Select(g => new DailySummaryDto(
                g.Key,
                g.Count(),
                g.Where(i => i.TransactionType == TransactionType.Sale).Sum(i => i.TotalAmount),
                g.Where(i => i.TransactionType == TransactionType.Refund).Sum(i => i.TotalAmount),
                g.Where(i => i.TransactionType == TransactionType.Sale).Sum(i => i.TotalAmount)
                    - g.Where(i => i.TransactionType == TransactionType.Refund).Sum(i => i.TotalAmount)))
            .OrderBy(s => s.Date)
            .ToList();

        return summaries;
    }
}
