using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Reports.Queries;

public class GetDashboardOverviewHandler : IRequestHandler<GetDashboardOverviewQuery, DashboardDto>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetDashboardOverviewHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<DashboardDto> Handle(GetDashboardOverviewQuery query, CancellationToken cancellationToken)
    {
        var dateFrom = query.DateFrom;
        // DateTo is widened to the start of the next day and used as an exclusive bound, so every
        // invoice created on the last day counts; for DateTo of 10 March at 15:00 the bound
        // becomes 11 March 00:00. DateFrom keeps its time of day.
        var dateTo = query.DateTo.Date.AddDays(1);

        // --- Fiscal invoices in the date range ---
        var invoices = await _dbContext.FiscalInvoices
            .Where(fi => fi.CreatedAt >= dateFrom && fi.CreatedAt < dateTo
                         && (fi.InvoiceType == InvoiceType.Factura
                             || fi.InvoiceType == InvoiceType.NotaCredito)
                         && fi.Status != InvoiceStatus.Error)
            .ToListAsync(cancellationToken);

        // Refunds (and cancellations) are stored as refund transactions; they are summed
        // separately and not subtracted from this total.
        var totalSales = invoices
            .Where(fi => fi.InvoiceType == InvoiceType.Factura && fi.TransactionType == TransactionType.Sale)
            .Sum(fi => fi.TotalAmount);
        var totalTransactions = invoices.Count(fi => fi.InvoiceType == InvoiceType.Factura && fi.TransactionType == TransactionType.Sale);
        var totalCreditNotes = invoices
            .Where(fi => fi.TransactionType == TransactionType.Refund)
            .Sum(fi => fi.TotalAmount);
        var totalCreditNoteCount = invoices.Count(fi => fi.TransactionType == TransactionType.Refund);

        // --- Sale IDs from approved sale invoices ---
        var saleInvoices = await _dbContext.FiscalInvoices
            .Where(fi => fi.CreatedAt >= dateFrom && fi.CreatedAt < dateTo
                         && fi.TransactionType == TransactionType.Venta
                         && fi.InvoiceType != InvoiceType.DocumentoNoFiscal
                         && fi.InvoiceType != InvoiceType.NotaDebito
                         && fi.InvoiceType != InvoiceType.NotaCredito
                         && fi.Status == InvoiceStatus.Aprobada)
            .ToListAsync(cancellationToken);

        // Contingency sales are dropped here even though the query above matched them; a sale with
        // several qualifying invoices is kept once by the set.
        var saleIds = saleInvoices
            .Where(fi => fi.TransactionType != TransactionType.VentaContingencia)
            .Select(fi => fi.SaleId)
            .ToHashSet();

        // --- Payments for valid sales ---
        var payments = saleIds.Count > 0
            ? await _dbContext.SalePayments
                .Where(sp => saleIds.Contains(sp.SaleId))
                .ToListAsync(cancellationToken)
            : new List<SalePayment>();

        // Revenue comes from payments on approved sales, so it can differ from the invoice totals
        // above.
        var cashSales = payments.Where(p => p.PaymentType == PaymentType.Cash).Sum(p => p.Amount);
        var cardSales = payments.Where(p => p.PaymentType == PaymentType.Card).Sum(p => p.Amount);
        var totalRevenue = payments.Sum(p => p.Amount);

        // Payments are grouped by payment type. Shares are percentages of all payments; with 300 cash and 100 card, cash gets 75 and card 25. A zero total gives 0
        // instead of dividing by zero.
        var paymentTypeRevenue = payments
            .GroupBy(p => p.PaymentType.ToString())
            .Select(g => new PaymentTypeRevenueDto(
                g.Key,
                g.Sum(p => p.Amount),
                totalRevenue > 0 ? g.Sum(p => p.Amount) / totalRevenue * 100 : 0))
            .OrderByDescending(d => d.TotalAmount)
            .ToList();

        // --- Top sellers ---
        var saleItems = saleIds.Count > 0
            ? await _dbContext.SaleItems
                .Where(si => saleIds.Contains(si.SaleId))
                .ToListAsync(cancellationToken)
            : new List<SaleItem>();

        // Items are grouped by product name, so the same product under two names is ranked
        // twice. Ranking is by revenue, not quantity, and ranks start at 1.
        var topSellers = saleItems
            .GroupBy(si => si.ProductName)
            .Select(g => new { Name = g.Key, Quantity = g.Sum(si => si.Quantity), Revenue = g.Sum(si => si.LineTotal) })
            .OrderByDescending(g => g.Revenue)
            .Take(5)
            .Select((g, i) => new TopSellerDto(i + 1, g.Name, g.Quantity, g.Revenue))
            .ToList();

        return new DashboardDto(totalSales, totalTransactions, cashSales, cardSales,
            totalCreditNotes, totalCreditNoteCount, topSellers, paymentTypeRevenue);
    }
}
