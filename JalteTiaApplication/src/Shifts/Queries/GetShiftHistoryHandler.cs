/*
 * Lists closed shifts a page at a time, newest closing first, optionally filtered by closing-date
 * range and cashier, and adds each cashier's name. The filtered query is counted for the total
 * before one page is projected. Names are fetched in a second query for only the cashiers on that
 * page.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Shifts.Queries;

public class GetShiftHistoryHandler : IRequestHandler<GetShiftHistoryQuery, GetShiftHistoryResponse>
{
    private readonly IJalteTiaDbContext _dbContext;


    public GetShiftHistoryHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }


    public async Task<GetShiftHistoryResponse> Handle(GetShiftHistoryQuery request, CancellationToken ct)
    {
        var query = _dbContext.Shifts.Where(s => s.Status == ShiftStatus.Closed);

        if (request.DateFrom.HasValue)
            query = query.Where(s => s.ClosedAt != null && s.ClosedAt >= request.DateFrom.Value);

        // Adding one day with a strict less-than makes a midnight DateTo cover its whole day, e.g.
        // DateTo 5 March keeps closes before 6 March 00:00.
        if (request.DateTo.HasValue)
            query = query.Where(s => s.ClosedAt != null && s.ClosedAt < request.DateTo.Value.AddDays(1));

        if (request.CashierId.HasValue)
            query = query.Where(s => s.CashierId == request.CashierId.Value);

        // The total covers every matching shift, not just this page.
        var total = await query.CountAsync(ct);

        // Page is 1-based: Page 3 with PageSize 20 skips 40 rows and returns rows 41–60.
        var rows = await query
            .OrderByDescending(s => s.ClosedAt)
            .Skip((request.Page - 1) * request.PageSize)
            .Take(request.PageSize)
            .Select(s => new
            {
                s.Id,
                s.CashierId,
                s.OpenedAt,
                s.ClosedAt,
                s.OpeningFloat,
                s.ExpectedCash,
                s.CountedCash,
                s.Discrepancy,
                s.TotalSales,
                s.TotalRefunds,
                s.InvoiceCount
            })
            .ToListAsync(ct);

        // A page past the end returns early with the total still set.
        if (rows.Count == 0)
            return new GetShiftHistoryResponse([], total, request.Page, request.PageSize);

        var cashierIds = rows.Select(r => r.CashierId).Distinct().ToList();
        var cashiers = await _dbContext.Cashiers
            .Where(c => cashierIds.Contains(c.Id))
            .ToDictionaryAsync(c => c.Id, c => c.Name, ct);

        // A cashier id with no matching cashier row gets a dash as its name.
        var items = rows.Select(r => new ShiftHistoryItemDto(
        r.Id,
        r.CashierId,
        cashiers.GetValueOrDefault(r.CashierId, "—"),
        r.OpenedAt,
        r.ClosedAt,
        r.OpeningFloat,
        r.ExpectedCash,
        r.CountedCash,
        r.Discrepancy,
        r.TotalSales,
        r.TotalRefunds,
        r.InvoiceCount))
        .ToList();

        return new GetShiftHistoryResponse(items, total, request.Page, request.PageSize);
    }
}
