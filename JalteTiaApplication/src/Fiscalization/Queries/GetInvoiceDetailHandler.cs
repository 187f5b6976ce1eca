/*
 * Handles a MediatR query that loads one fiscal invoice by id and returns it as a detail DTO, or
 * null when no invoice matches. When the invoice is linked to a sale, that sale's items and
 * payments are loaded too. The sale's subtotal and discount total then replace the fallback
 * values. Without a sale, the lists stay empty, the subtotal equals the invoice total and the
 * discount is zero. Invoice-level fields are copied straight from the stored invoice.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Fiscalization.Queries;

public class GetInvoiceDetailHandler : IRequestHandler<GetInvoiceDetailQuery, InvoiceDetailDto?>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetInvoiceDetailHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<InvoiceDetailDto?> Handle(GetInvoiceDetailQuery query, CancellationToken cancellationToken)
    {
        var invoice = await _dbContext.FiscalInvoices
            .FirstOrDefaultAsync(i => i.Id == query.InvoiceId, cancellationToken);

        if (invoice is null) return null;

        // Fetch related sale with items and payments
        List<InvoiceItemDto> items = new();
        List<InvoicePaymentDto> payments = new();
        // Fallbacks used when there is no linked sale or it is not found; for example, an invoice
        // total of 120 gives Subtotal 120 and DiscountTotal 0.
        decimal subtotal = invoice.TotalAmount;
        decimal discountTotal = 0;

        if (invoice.SaleId.HasValue)
        {
            var sale = await _dbContext.Sales
                .Include(s => s.Items.OrderBy(i => i.SortOrder))
                .Include(s => s.Payments)
                .FirstOrDefaultAsync(s => s.Id == invoice.SaleId.Value, cancellationToken);

            // A SaleId that matches no row is tolerated, and the DTO is still built from the
            // invoice alone.
            if (sale is not null)
            {
                subtotal = sale.Subtotal;
                discountTotal = sale.DiscountTotal;

                // Item order comes from the filtered Include sorted by SortOrder, and the barcode
                // is exposed as the item code.
                items = sale.Items.Select(i => new InvoiceItemDto(
                    SortOrder: i.SortOrder,
                    ItemCode: i.Barcode,
                    Name: i.ProductName,
                    Quantity: i.Quantity,
                    UnitPrice: i.UnitPrice,
                    TaxLabel: i.TaxLabel,
                    DiscountType: i.DiscountType,
                    DiscountValue: i.DiscountValue,
                    LineTotal: i.LineTotal
                )).ToList();

                payments = sale.Payments.Select(p => new InvoicePaymentDto(
                    PaymentType: p.PaymentType,
                    Amount: p.Amount,
                    Reference: p.Reference
                )).ToList();
            }
        }

        return new InvoiceDetailDto(
            Id: invoice.Id,
            InvoiceNumber: invoice.InvoiceNumber,
            InvoiceType: invoice.InvoiceType,
            TransactionType: invoice.TransactionType,
            TotalAmount: invoice.TotalAmount,
            BuyerId: invoice.BuyerId,
            CashierName: invoice.CashierName,
            CreatedAt: invoice.CreatedAt,
            Status: invoice.Status,
            ReferentDocumentNumber: invoice.ReferentDocumentNumber,
            Journal: invoice.Journal,
            QRCodeBase64: invoice.VerificationQRCode,
            VerificationUrl: invoice.VerificationUrl,
            PaymentSummary: invoice.PaymentSummary,
            Subtotal: subtotal,
            DiscountTotal: discountTotal,
            Items: items,
            Payments: payments
        );
    }
}
