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

    /// <summary>
    /// Returns null only when the invoice id is unknown; a missing or deleted sale still yields the
    /// invoice with empty items and payments.
    /// </summary>
    public async Task<InvoiceDetailDto?> Handle(GetInvoiceDetailQuery query, CancellationToken cancellationToken)
    {
        var invoice = await _dbContext.FiscalInvoices
            .FirstOrDefaultAsync(i => i.Id == query.InvoiceId, cancellationToken);

        if (invoice is null) return null;

        // Fetch related sale with items and payments
        List<InvoiceItemDto> items = new();
        List<InvoicePaymentDto> payments = new();
        // Defaults assume no linked sale: subtotal equals the invoice total and discount is zero,
        // so a total of 120 reports subtotal 120, discount 0.
        decimal subtotal = invoice.TotalAmount;
        decimal discountTotal = 0;

        if (invoice.SaleId.HasValue)
        {
            var sale = await _dbContext.Sales
                .Include(s => s.Items.OrderBy(i => i.SortOrder))
                .Include(s => s.Payments)
                .FirstOrDefaultAsync(s => s.Id == invoice.SaleId.Value, cancellationToken);

            // SaleId can point to a sale that no longer exists; then the defaults above stay in
            // place rather than failing.
            if (sale is not null)
            {
                // With a sale, subtotal and discount come from the sale, not the invoice, so they
                // may differ from the invoice total.
                subtotal = sale.Subtotal;
                discountTotal = sale.DiscountTotal;

                // Item order follows SortOrder from the filtered Include; payments keep whatever
                // order the database returns.
                items = sale.Items.Select(i => new InvoiceItemDto(
                    sort_order: i.SortOrder,
                    item_code: i.ItemCode,
                    name: i.Name,
                    unit: i.Unit,
                    quantity: i.Quantity,
                    unit_price: i.UnitPrice,
                    vat_rate: i.VatRateSnapshot,
                    vat_amount: i.VatAmount,
                    discount_type: i.DiscountType,
                    discount_amount: i.DiscountAmount,
                    discount_percent: i.DiscountPercent,
                    item_type: i.ItemType,
                    line_total: i.LineTotal,
                    is_exempt: i.IsExempt,
                    exemption_reason: i.ExemptionReason
                )).ToList();

                payments = sale.Payments.Select(p => new InvoicePaymentDto(
                    payment_type: p.PaymentType,
                    amount: p.Amount,
                    reference: p.Reference
                )).ToList();
            }
        }

        return new InvoiceDetailDto(
            id: invoice.Id,
            invoice_number: invoice.InvoiceNumber,
            invoice_type: invoice.InvoiceType,
            transaction_type: invoice.TransactionType,
            total_amount: invoice.TotalAmount,
            buyer_id: invoice.BuyerId,
            cashier_name: invoice.CashierName,
            created_at: invoice.CreatedAt,
            status: invoice.Status,
            referent_document_number: invoice.ReferentDocumentNumber,
            journal: invoice.Journal,
            verification_qr_code: invoice.VerificationQRCode,
            verification_url: invoice.VerificationUrl,
            payment_summary: invoice.PaymentSummary,
            subtotal: subtotal,
            discount_total: discountTotal,
            items: items,
            payments: payments
        );
    }
}
