using JalteTia.Application.Shifts.Commands;
using JalteTia.Application.Common.Interfaces;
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
        var cashIn = movements.Where(m => m.Type == "In").Sum(m => m.Amount);
        var cashOut = movements.Where(m => m.Type == "Out").Sum(m => m.Amount);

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
        // Invoices with no status, or approved or pending ones, count as valid. Every sales figure
        // below takes only payments whose sale has at least one valid invoice.
        var validInvoices = fiscalInvoices.Where(fi => fi.EstadoComunicacao == null || fi.EstadoComunicacao == "APROVADO" || fi.EstadoComunicacao == "PENDENTE").ToList();
        var salesCash = payments.Where(p => p.PaymentType == "Cash").Where(p => validInvoices.Any(fi => fi.SaleId == p.SaleId)).Sum(p => p.Amount);
        var salesCard = payments.Where(p => p.PaymentType is "TPA" or "CreditCard").Where(p => validInvoices.Any(fi => fi.SaleId == p.SaleId)).Sum(p => p.Amount);
        // Card payments are subtracted, not ignored: a shift with float 100, cash sales 50, card
        // sales 30, cash in 10 and cash out 5 gives 100 + 50 - 30 + 10 - 5 = 125.
        var expectedCash = shift.OpeningFloat + salesCash - salesCard + cashIn - cashOut;

        // Negative-total documents are left out of the invoice total, tax and count, so they never
        // lower these figures.
        var invoiceTotal = validInvoices.Where(fi => fi.TotalGross >= 0).Sum(fi => fi.TotalGross);
        var invoiceTax = validInvoices.Where(fi => fi.TotalGross >= 0).Sum(fi => fi.TotalTax);
        var invoiceCount = validInvoices.Count(fi => fi.TotalGross >= 0);
        
        // This is a count of approved negative-total documents, not an amount, even though the
        // value is named as a total.
        var creditNoteTotal = validInvoices.Count(fi => fi.EstadoComunicacao == "APROVADO" && fi.TotalGross < 0);
        var invoicesPending = validInvoices.Count(fi => fi.EstadoComunicacao == "PENDENTE");
        // Invalidated and rejected counts read the full invoice list, because validInvoices
        // already excludes these statuses.
        var documentesInvalidated = fiscalInvoices.Count(fi => fi.EstadoComunicacao == "INVALIDADO");
        var documentsRejected = fiscalInvoices.Count(fi => fi.EstadoComunicacao == "REJEITADO");

        var paymentGroups = payments
            .Where(p => validInvoices.Any(fi => fi.SaleId == p.SaleId))
            .GroupBy(p => p.PaymentType)
            .Select(g => new PaymentTypeSummary(g.Key, g.Sum(p => p.Amount), g.Count()))
            .ToList();

        var movementsDto = movements.Select(m => new CashMovementDto(m.Type, m.Amount, m.Reason, m.CreatedAt)).ToList();

        return new ShiftSummaryDto(
            shift.Id,
            shift.CashierId,
            cashierName,
            shift.OpenedAt,
            shift.OpeningFloat,
            salesCash,
            salesCard,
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
