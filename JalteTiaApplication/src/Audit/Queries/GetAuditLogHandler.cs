/*
 * Reads every audit entry newest first, then filters them in memory by the optional event type,
 * entity type, cashier and inclusive date range. It counts the entries that pass and returns one
 * page of them as DTOs. Each DTO's cashier name is looked up from the full list of cashiers.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Audit.Queries;

public class GetAuditLogHandler : IRequestHandler<GetAuditLogQuery, GetAuditLogResponse>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetAuditLogHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<GetAuditLogResponse> Handle(GetAuditLogQuery query, CancellationToken cancellationToken)
    {
        var entries = await _dbContext.AuditLogEntries
            .OrderByDescending(a => a.Timestamp)
            .ToListAsync(cancellationToken);

        // Matching uses EventType.ToString(), so the query text must equal that string exactly,
        // case included.
        if (!string.IsNullOrEmpty(query.EventType))
            entries = entries.Where(a => a.EventType.ToString() == query.EventType).ToList();

        if (!string.IsNullOrEmpty(query.EntityType))
            entries = entries.Where(a => a.EntityType == query.EntityType).ToList();

        if (query.CashierId.HasValue)
            entries = entries.Where(a => a.CashierId == query.CashierId.Value).ToList();

        if (query.DateFrom.HasValue)
            entries = entries.Where(a => a.Timestamp >= query.DateFrom.Value).ToList();

        if (query.DateTo.HasValue)
            entries = entries.Where(a => a.Timestamp <= query.DateTo.Value).ToList();

        // The count is taken after filtering but before paging, so it covers every matching entry,
        // not just this page.
        var totalCount = entries.Count;

        var cashiers = await _dbContext.Cashiers.ToListAsync(cancellationToken);
        var cashierNames = cashiers.ToDictionary(c => c.Id, c => c.Name);

        // Page numbers are 1-based: PageNumber 3 with PageSize 20 skips 40 entries and takes the
        // next 20. A page past the end gives an empty list.
        var pagedEntries = entries
            .Skip((query.PageNumber - 1) * query.PageSize)
            .Take(query.PageSize)
            .Select(a => new AuditLogEntryDto(
                a.Id,
                a.CashierId,
                a.CashierId.HasValue && cashierNames.ContainsKey(a.CashierId.Value) ? cashierNames[a.CashierId.Value] : null,
                a.EventType,
                a.EntityType,
                a.EntityId,
                a.Details,
                a.Timestamp))
            .ToList();

        return new GetAuditLogResponse(pagedEntries, totalCount, query.PageNumber, query.PageSize);
    }
}
