/*
 * Reports revenue per payment type for completed sales in a date range, counting only sales that
 * have a fiscalized, reportable sale invoice. Three queries run in order: sales in the period,
 * their qualifying invoices, then payments of those sales; each step returns an empty list when it
 * finds nothing. Payments are grouped by payment type, summed, given a share of the total and
 * sorted by amount, largest first.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Reports.Queries;

public class GetRevenueByPaymentTypeHandler : IRequestHandler<GetRevenueByPaymentTypeQuery, List<PaymentTypeRevenueDto>>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetRevenueByPaymentTypeHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<PaymentTypeRevenueDto>> Handle(
        GetRevenueByPaymentTypeQuery query,
        CancellationToken cancellationToken)
    {
        // Exclusive upper bound at midnight after DateTo, so the whole last day counts even if
        // DateTo carries a time.
        var to = query.DateTo.Date.AddDays(1);

        var periodSales = await _dbContext.Sales
            .Where(s => s.Status == SaleStatus.Completed
                && s.CreatedAt >= query.DateFrom
                && s.CreatedAt < to)
            .ToListAsync(cancellationToken);

        var saleIds = periodSales.Select(s => s.Id).ToList();
        if (saleIds.Count == 0) return new List<PaymentTypeRevenueDto>();

        var docs = await _dbContext.FiscalInvoices
            .Where(i => i.SaleId.HasValue
                && saleIds.Contains(i.SaleId.Value)
                && i.TransactionType == TransactionType.Sale
                && i.InvoiceType != InvoiceType.Training
                && i.InvoiceType != InvoiceType.Proforma
                && i.InvoiceType != InvoiceType.Advance
                && i.Status == InvoiceStatus.Fiscalized)
            .ToListAsync(cancellationToken);

        // A set, so a sale with several qualifying invoices still counts once.
        var validDocSaleIds = docs.Select(d => d.SaleId!.Value).ToHashSet();
        if (validDocSaleIds.Count == 0) return new List<PaymentTypeRevenueDto>();

        var payments = await _dbContext.SalePayments
            .Where(p => validDocSaleIds.Contains(p.SaleId))
            .ToListAsync(cancellationToken);

        var total = payments.Sum(p => p.Amount);
        // Also guards the percentage division below against a zero total.
        if (total == 0) return new List<PaymentTypeRevenueDto>();

        var result = payments
            .GroupBy(p => p.PaymentType.ToString())
            .Select(g =>
            {
                var amount = g.Sum(p => p.Amount);
                return new PaymentTypeRevenueDto(
                    string.IsNullOrWhiteSpace(g.Key) ? "Yonmasdan" : g.Key,
                    amount,
                    Math.Round(amount / total * 100, 1));
            })
            .OrderByDescending(x => x.TotalAmount)
            .ToList();

        return result;
    }
}
