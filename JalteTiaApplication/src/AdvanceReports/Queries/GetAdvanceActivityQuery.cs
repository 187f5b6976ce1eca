/*
 * Reports advance-invoice activity over a date range. The handler filters fiscal invoices in the
 * database, then groups them in memory into day, week or month periods and sums counts and totals
 * for each period. Rows are returned ordered by period start, and a period with no matching
 * invoices gets no row.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.AdvanceReports.Queries;

public record GetAdvanceActivityQuery(
    DateTime From,
    DateTime To,
    AdvanceActivityGrain Grain) : IRequest<List<AdvanceActivityRow>>;

public class GetAdvanceActivityHandler(IJalteTiaDbContext dbContext)
    : IRequestHandler<GetAdvanceActivityQuery, List<AdvanceActivityRow>>
{
    public async Task<List<AdvanceActivityRow>> Handle(
        GetAdvanceActivityQuery query, CancellationToken cancellationToken)
    {
        // From is inclusive and To is exclusive, and only the five projected columns are fetched
        // before grouping.
        var rows = await dbContext.FiscalInvoices
            .Where(i =>
                (int)i.InvoiceType == 4 ||
                (int)i.InvoiceType == 8 ||
                i.TransactionType == TransactionType.AdvanceCollection)
            .Where(i => i.CreatedAt >= query.From && i.CreatedAt < query.To)
            .Select(i => new
            {
                i.InvoiceType,
                i.TransactionType,
                i.ReferentDocumentNumber,
                i.TotalAmount,
                i.CreatedAt
            })
            .ToListAsync(cancellationToken);

        // Each column counts only the rows that fit it. A type 4 row whose transaction is not Sale
        // still makes its period appear but adds to no column.
        return rows
            .GroupBy(r => GetBucketStart(r.CreatedAt, query.Grain))
            .OrderBy(g => g.Key)
            .Select(g => new AdvanceActivityRow
            {
                PeriodStart = g.Key,
                IssuedCount = g.Count(r =>
                    (int)r.InvoiceType == 4 &&
                    r.TransactionType == TransactionType.Sale),
                IssuedAmount = g.Where(r =>
                    (int)r.InvoiceType == 4 &&
                    r.TransactionType == TransactionType.Sale)
                    .Sum(r => r.TotalAmount),
                ConsumedCount = g.Count(r =>
                    (int)r.InvoiceType == 0 &&
                    r.TransactionType == TransactionType.AdvanceCollection),
                ConsumedAmount = g.Where(r =>
                    (int)r.InvoiceType == 0 &&
                    r.TransactionType == TransactionType.AdvanceCollection)
                    .Sum(r => r.TotalAmount),
                CancelledCount = g.Count(r =>
                    (int)r.InvoiceType == 8),
                CancelledAmount = g.Where(r =>
                    (int)r.InvoiceType == 8)
                    .Sum(r => r.TotalAmount)
            })
            .ToList();
    }

    /// <summary>
    /// Weeks start on Sunday because DayOfWeek is 0 for Sunday, so a Wednesday (3) moves back three
    /// days. Any unlisted grain falls back to days.
    /// </summary>
    private static DateTime GetBucketStart(DateTime dt, AdvanceActivityGrain grain) => grain switch
    {
        AdvanceActivityGrain.Day => dt.Date,
        AdvanceActivityGrain.Week => dt.Date.AddDays(-(int)dt.DayOfWeek),
        AdvanceActivityGrain.Month => new DateTime(dt.Year, dt.Month, 1),
        _ => dt.Date
    };
}
