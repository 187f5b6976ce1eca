/*
 * Answers a MediatR query for one page of fiscal invoices. The handler loads every invoice newest
 * first, narrows the list in memory with each filter that was supplied, counts the matches, and
 * then pages and maps them to list DTOs.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Fiscalization.Queries;

/// <summary>
/// Every filter is optional, and null leaves that filter off. Paging defaults to page 1 with 20
/// rows.
/// </summary>
public record GetInvoicesQuery(
    int PageNumber = 1,
    int PageSize = 20,
    InvoiceStatus? Status = null,
    InvoiceType? InvoiceType = null,
    TransactionType? TransactionType = null,
    DateTime? DateFrom = null,
    DateTime? DateTo = null,
    string? SearchTerm = null,
    List<InvoiceType>? InvoiceTypes = null
) : IRequest<GetInvoicesResponse>;

public record GetInvoicesResponse(
    List<InvoiceListDto> Invoices,
    int TotalCount,
    int PageNumber,
    int PageSize
);

public record InvoiceListDto(
    int Id,
    string InvoiceNumber,
    InvoiceType InvoiceType,
    DateTime CreatedAt,
    decimal TotalAmount,
    InvoiceStatus Status,
    bool IsTotalPaid,
    string? FractureNumber,
    // read by the invoice history card (InvoiceHistoryPageView)
    TransactionType TransactionType,
    string CashierName,
    string? BuyerId
);

public class GetInvoicesHandler : IRequestHandler<GetInvoicesQuery, GetInvoicesResponse>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetInvoicesHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<GetInvoicesResponse> Handle(GetInvoicesQuery query, CancellationToken cancellationToken)
    {
        // The table is read in full at this point, so all later Where calls run over the loaded
        // list rather than in SQL.
        IEnumerable<FiscalInvoice> invoicesQuery = await _dbContext.FiscalInvoices
            .OrderByDescending(i => i.CreatedAt)
            .ToListAsync(cancellationToken);

        if (query.Status.HasValue)
            invoicesQuery = invoicesQuery.Where(i => i.Status == query.Status.Value);

        if (query.InvoiceType.HasValue)
            invoicesQuery = invoicesQuery.Where(i => i.InvoiceType == query.InvoiceType.Value);

        // This filter is combined with the single InvoiceType filter, so supplying both keeps only
        // the rows that pass both.
        if (query.InvoiceTypes != null && query.InvoiceTypes.Count > 0)
            invoicesQuery = invoicesQuery.Where(i => query.InvoiceTypes.Contains(i.InvoiceType));

        if (query.TransactionType.HasValue)
            invoicesQuery = invoicesQuery.Where(i => i.TransactionType == query.TransactionType.Value);

        if (query.DateFrom.HasValue)
            invoicesQuery = invoicesQuery.Where(i => i.CreatedAt >= query.DateFrom.Value);

        // Both date bounds are inclusive.
        if (query.DateTo.HasValue)
            invoicesQuery = invoicesQuery.Where(i => i.CreatedAt <= query.DateTo.Value);

        if (!string.IsNullOrWhiteSpace(query.SearchTerm))
        {
            var search = query.SearchTerm.Trim();
            // The trimmed term is matched ignoring case against the invoice number, or against a
            // non-null FractureNumber.
            invoicesQuery = invoicesQuery.Where(i =>
                i.InvoiceNumber.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                (i.FractureNumber != null && i.FractureNumber.Contains(search, StringComparison.OrdinalIgnoreCase))
            );
        }

        // The filtered list is built once so that the total count and the page are taken from the
        // same rows.
        var filteredInvoices = invoicesQuery.ToList();
        var totalCount = filteredInvoices.Count;

        // For example, page 3 with size 20 skips 40 rows and takes the next 20. A page of 0 or
        // less gives a negative skip, which Skip treats as zero.
        var invoices = filteredInvoices
            .Skip((query.PageNumber - 1) * query.PageSize)
            .Take(query.PageSize)
            .Select(i => new InvoiceListDto(
                i.Id,
                i.InvoiceNumber,
                i.InvoiceType,
                i.CreatedAt,
                i.TotalAmount,
                i.Status,
                i.IsTotalPaid,
                i.FractureNumber,
                i.TransactionType,
                i.CashierName,
                i.BuyerId))
            .ToList();

        // The requested page number and size are returned unchanged.
        return new GetInvoicesResponse(invoices, totalCount, query.PageNumber, query.PageSize);
    }
}
