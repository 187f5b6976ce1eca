using JalteTia.Application.Shifts.Commands;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace JalteTia.Application.Shifts.Queries;

public class GetShiftSummaryHandler : IRequestHandler<GetShiftSummaryQuery, ShiftSummaryDto?>
{
    private readonly IJalteTiaDbContext _context;

    public GetShiftSummaryHandler(IJalteTiaDbContext dbContext)
    {
        _context = dbContext;
    }

    public async Task<ShiftSummaryDto?> Handle(GetShiftSummaryQuery query, CancellationToken cancellationToken)
    {
        var shift = await _context.Shifts.FirstOrDefaultAsync(s => s.Id == query.ShiftId, cancellationToken);
        if (shift == null) return null;

        var cashier = await _context.Cashiers.FirstOrDefaultAsync(c => c.Id == shift.CashierId, cancellationToken);
        // A shift whose cashier record is missing still gets a summary, under a fixed fallback
        // name.
        var cashierName = cashier?.Name ?? "Desconhecido";

        // Movements are ordered by creation time so the returned list reads chronologically.
        var movements = await _context.ShiftCashMovements.Where(m => m.ShiftId == query.ShiftId).OrderBy(m => m.CreatedAt).ToListAsync(cancellationToken);
        var cashIn = movements.Where(m => m.Type == CashMovementType.In).Sum(m => m.Amount);
        var cashOut = movements.Where(m => m.Type == CashMovementType.Out).Sum(m => m.Amount);

        var sales = await _context.Sales
            .Where(s => s.ShiftId == query.ShiftId)
            .ToListAsync(cancellationToken);
        var saleIds = sales.Select(s => s.Id).ToList();

        // With no sales, the query is skipped and an empty list stands in, so every sum below
        // comes out as zero.
        var payments = saleIds.Count > 0
            ? await _context.SalePayments
                .Where(p => saleIds.Contains(p.SaleId))
                .ToListAsync(cancellationToken)
            : new List<JalteTia.Domain.Entities.SalePayment>();

        var fiscalInvoices = saleIds.Count > 0
            ? await _context.FiscalInvoices
                .Where(fi => fi.SaleId != null && saleIds.Contains(fi.SaleId.Value))
                .ToListAsync(cancellationToken)
            : new List<JalteTia.Domain.Entities.FiscalInvoice>();
        // Issued invoices count as valid. Every sales figure below takes only payments whose sale
        // has at least one valid invoice.
        var validInvoices = fiscalInvoices.Where(fi => fi.Status == InvoiceStatus.Issued).ToList();
        var salesCash = payments.Where(p => p.PaymentType == PaymentType.Cash).Where(p => validInvoices.Any(fi => fi.SaleId == p.SaleId)).Sum(p => p.Amount);
        var salesCard = payments.Where(p => p.PaymentType == PaymentType.Card).Where(p => validInvoices.Any(fi => fi.SaleId == p.SaleId)).Sum(p => p.Amount);
        // Cash paid back by the refunds and cancels made in the shift (its sales with status Refund).
        var cashRefunds = payments.Where(p => p.PaymentType == PaymentType.Cash)
            .Where(p => sales.Any(s => s.Id == p.SaleId && s.Status == SaleStatus.Refund)).Sum(p => p.Amount);
        // Card payments never reach the drawer: a shift with float 100, cash sales 50, card sales
        // 30, cash refunds 20, cash in 10 and cash out 5 gives 100 + 50 - 20 + 10 - 5 = 135.
        var expectedCash = shift.OpeningFloat + salesCash - cashRefunds + cashIn - cashOut;

        // Refund documents are left out of the invoice total, tax and count, so they never lower
        // these figures.
        var invoiceTotal = validInvoices.Where(fi => fi.TransactionType != TransactionType.Refund).Sum(fi => fi.TotalAmount);
        var invoiceTax = validInvoices.Where(fi => fi.TransactionType != TransactionType.Refund).Sum(fi => fi.VatAmount ?? 0);
        var invoiceCount = validInvoices.Count(fi => fi.TransactionType != TransactionType.Refund);

        // A count of issued refund documents.
        var creditNoteTotal = validInvoices.Count(fi => fi.TransactionType == TransactionType.Refund);
        var invoicesPending = fiscalInvoices.Count(fi => fi.Status == InvoiceStatus.Draft);
        // Cancelled and failed counts read the full invoice list, because validInvoices already
        // excludes these statuses.
        var documentesInvalidated = fiscalInvoices.Count(fi => fi.Status == InvoiceStatus.Cancelled);
        var documentsRejected = fiscalInvoices.Count(fi => fi.Status == InvoiceStatus.Error);

        var paymentGroups = payments
            .Where(p => validInvoices.Any(fi => fi.SaleId == p.SaleId))
            .GroupBy(p => p.PaymentType)
            .Select(g => new PaymentTypeSummary(g.Key.ToString(), g.Sum(p => p.Amount), g.Count()))
            .ToList();

        var movementsDto = movements.Select(m => new CashMovementDto(m.CreatedAt, m.Type, m.Amount, m.Reason)).ToList();

        return new ShiftSummaryDto(
            shift.Id,
            shift.CashierId,
            cashierName,
            shift.OpenedAt,
            shift.OpeningFloat,
            salesCash,
            salesCard,
            cashRefunds,
            cashIn,
            cashOut,
            expectedCash,
            invoiceTotal,
            invoiceTax,
            invoiceCount,
            creditNoteTotal,
            invoicesPending,
            documentesInvalidated,
            documentsRejected,
            paymentGroups,
            movementsDto);
    }
}
