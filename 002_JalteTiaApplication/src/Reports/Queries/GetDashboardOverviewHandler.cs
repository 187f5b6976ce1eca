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
                         && (fi.InvoiceType == FiscalInvoiceType.Factura
                             || fi.InvoiceType == FiscalInvoiceType.NotaCredito)
                         && fi.Status != FiscalInvoiceStatus.Error)
            .ToListAsync(cancellationToken);

        // Credit notes are summed separately and not subtracted from this total.
        var totalSales = invoices
            .Where(fi => fi.InvoiceType == FiscalInvoiceType.Factura)
            .Sum(fi => fi.GrandTotal);
        var totalTransactions = invoices.Count(fi => fi.InvoiceType == FiscalInvoiceType.Factura);
        var totalCreditNotes = invoices
            .Where(fi => fi.InvoiceType == FiscalInvoiceType.NotaCredito)
            .Sum(fi => fi.GrandTotal);
        var totalCreditNoteCount = invoices.Count(fi => fi.InvoiceType == FiscalInvoiceType.NotaCredito);

        // --- Sale IDs from approved sale invoices ---
        var saleInvoices = await _dbContext.FiscalInvoices
            .Where(fi => fi.CreatedAt >= dateFrom && fi.CreatedAt < dateTo
                         && fi.TransactionType == FiscalTransactionType.Venta
                         && fi.InvoiceType != FiscalInvoiceType.DocumentoNoFiscal
                         && fi.InvoiceType != FiscalInvoiceType.NotaDebito
                         && fi.InvoiceType != FiscalInvoiceType.NotaCredito
                         && fi.Status == FiscalInvoiceStatus.Aprobada)
            .ToListAsync(cancellationToken);

        // Contingency sales are dropped here even though the query above matched them; a sale with
        // several qualifying invoices is kept once by the set.
        var saleIds = saleInvoices
            .Where(fi => fi.TransactionType != FiscalTransactionType.VentaContingencia)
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
        var cashSales = payments.Where(p => p.PaymentMethod == PaymentMethod.Efectivo).Sum(p => p.Amount);
        var cardSales = payments.Where(p => p.PaymentMethod == PaymentMethod.Tarjeta).Sum(p => p.Amount);
        var totalRevenue = payments.Sum(p => p.Amount);

        // Payments with no method are grouped under an empty key. Shares are percentages of all
        // payments; with 300 cash and 100 card, cash gets 75 and card 25. A zero total gives 0
        // instead of dividing by zero.
        var paymentTypeRevenue = payments
            .GroupBy(p => p.PaymentMethod ?? "")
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

        // Items are grouped by description text, so the same product under two descriptions is
        // ranked twice. Ranking is by revenue, not quantity, and ranks start at 1.
        var topSellers = saleItems
            .GroupBy(si => si.Description ?? "")
            .Select(g => new { Name = g.Key, Quantity = g.Sum(si => si.Quantity), Revenue = g.Sum(si => si.LineTotal) })
            .OrderByDescending(g => g.Revenue)
            .Take(5)
            .Select((g, i) => new TopSellerDto(i + 1, g.Name, g.Quantity, g.Revenue))
            .ToList();

        return new DashboardDto(totalSales, totalTransactions, cashSales, cardSales,
            totalCreditNotes, totalCreditNoteCount, topSellers, paymentTypeRevenue);
    }
}
