/*
 * Loads the newest fiscal invoices, optionally filtered by whether a buyer identifier is set, and
 * maps them to DTOs kept in newest-first order.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Fiscalization.Queries;

public class GetRecentInvoicesHandler : IRequestHandler<GetRecentInvoicesQuery, List<RecentInvoiceDto>>
{
    private readonly IJalteTiaDbContext _dbContext;
    public GetRecentInvoicesHandler(IJalteTiaDbContext dbContext) { _dbContext = dbContext; }

    public async Task<List<RecentInvoiceDto>> Handle(GetRecentInvoicesQuery query, CancellationToken cancellationToken)
    {
        var q = _dbContext.FiscalInvoices.OrderByDescending(i => i.CreatedAt).AsQueryable();
        // A null flag applies no buyer filter, and an empty BuyerId counts the same as no buyer.
        if (query.HasBuyerTin == true)
            q = q.Where(i => i.BuyerId != null && i.BuyerId != string.Empty);
        else if (query.HasBuyerTin == false)
            q = q.Where(i => i.BuyerId == null || i.BuyerId == string.Empty);
        // The limit applies after ordering and filtering, so a Count of 5 returns at most the five
        // newest matching invoices.
        var invoices = await q.Take(query.Count).ToListAsync(cancellationToken);
        return invoices.Select(i => new RecentInvoiceDto(
            i.Id, i.InvoiceNumber, i.TransactionType, i.PaymentSummary, i.TotalAmount, i.VatAmount,
            i.Status, i.BuyerName, i.BuyerId, i.CreatedAt
        )).ToList();
    }
}
