using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Exceptions;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Inventory;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Fiscalization.Commands;

/// <summary>
/// Fiscalizes the current cart: builds the sale, sends the invoice to the SDC,
/// persists the sale and its fiscal invoice, pushes the invoice in the background,
/// deducts stock, audits discounted sales and opens the cash drawer for cash sales.
/// </summary>
public class FiscalizeSaleHandler : IRequestHandler<FiscalizeSaleCommand, FiscalizeSaleResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISdcClient _sdcClient;
    private readonly ICartService _cartService;
    private readonly IInventoryService _inventoryService;
    private readonly IAuditLogger _auditLogger;
    private readonly ICashDrawer _cashDrawer;
    private readonly IInvoiceSyncService _invoiceSyncService;

    public FiscalizeSaleHandler(
        IJalteTiaDbContext dbContext,
        ISdcClient sdcClient,
        ICartService cartService,
        IInventoryService inventoryService,
        IAuditLogger auditLogger,
        ICashDrawer cashDrawer,
        IInvoiceSyncService invoiceSyncService)
    {
        _dbContext = dbContext;
        _sdcClient = sdcClient;
        _cartService = cartService;
        _inventoryService = inventoryService;
        _auditLogger = auditLogger;
        _cashDrawer = cashDrawer;
        _invoiceSyncService = invoiceSyncService;
    }

    public async Task<FiscalizeSaleResponse> Handle(
        FiscalizeSaleCommand command,
        CancellationToken cancellationToken)
    {
        // The cart is read once here, and every amount below comes from this same cart. It is
        // cleared only after the sale and the invoice are saved.
        var cart = _cartService.CurrentCart;

        // Build the domain Sale entity upfront
        var sale = new Sale
        {
            CashierId = command.CashierId,
            CustomerId = command.CustomerId,
            ShiftId = command.ShiftId,
            Status = SaleStatus.OpenTab,
            Subtotal = cart.Subtotal,
            // The cart discount and the applied promotions together.
            DiscountTotal = cart.Subtotal - cart.Total,
            Total = cart.Total,
            CartDiscountType = cart.CartDiscountType,
            CartDiscountValue = cart.CartDiscountValue,
            CreatedAt = DateTime.UtcNow
        };

        for (var i = 0; i < cart.Items.Count; i++)
        {
            var item = cart.Items[i];
            // SortOrder keeps the cart's item order, which is the same order the SDC lines are
            // built in below.
            sale.Items.Add(new SaleItem
            {
                ProductId = item.ProductId,
                ProductName = item.ProductName,
                Barcode = item.Barcode,
                TaxLabel = item.TaxLabel,
                UnitPrice = item.UnitPrice,
                Quantity = item.Quantity,
                DiscountType = item.DiscountType,
                DiscountValue = item.DiscountValue,
                LineTotal = item.LineTotal,
                StockTracked = item.StockTracked,
                SortOrder = i
            });
        }

        // Amount of the cart total not covered by non-cash payments.
        var nonCashPaid = command.Payments
            .Where(p => p.PaymentType != PaymentType.Cash)
            .Sum(p => p.Amount);
        var cashChangeDue = Math.Max(0m, cart.Total - nonCashPaid);

        // Track how much has already been allocated to cash payment lines.
        decimal cashChangeLeftToDraw = 0m;
        // Remaining amount available to non-cash payment lines, so no payment
        // record is larger than the invoice.
        decimal remainingForNonCash = Math.Min(nonCashPaid, cart.Total);
        foreach (var payment in command.Payments)
        {
            decimal amountApplied;
            if (payment.PaymentType == PaymentType.Cash)
            {
                // A cash line never records more than cashChangeDue minus what earlier cash lines
                // already recorded, and never less than 0.
                amountApplied = Math.Max(0m, Math.Min(payment.Amount, cashChangeDue - cashChangeLeftToDraw));
                cashChangeLeftToDraw += amountApplied;
            }
            else
            {
                // Non-cash lines share the remainingForNonCash budget in the order they arrive;
                // once it reaches 0, later lines record 0.
                amountApplied = Math.Min(payment.Amount, remainingForNonCash);
                remainingForNonCash -= amountApplied;
            }

            sale.Payments.Add(new SalePayment
            {
                PaymentType = payment.PaymentType,
                Amount = amountApplied,
                Reference = payment.Reference
            });
        }

        foreach (var promo in cart.AppliedPromotions)
        {
            // AppliedTo is "item_{index}" for a promotion on one item and "cart" otherwise. The
            // index is the position in cart.Items.
            var affectedItem = promo.AffectedItemIndex != null
                ? $"item_{promo.AffectedItemIndex}"
                : "cart";
            sale.Discounts.Add(new SaleDiscount
            {
                PromotionId = promo.PromotionId,
                DiscountType = DiscountType.FixedAmount,
                Value = promo.DiscountAmount,
                AppliedTo = affectedItem,
                Reason = promo.PromotionName
            });
        }

        // Build SDC line items; each line's signed amount is stored as its LineNet.
        //   - If the sale has a discount (cart discount and promotions): each line's amount is its
        //     LineTotal less a share of that discount proportional to LineTotal/Subtotal.
        //   - Else: the line amount is LineTotal.
        // The last line takes the remainder of the cart total.
        var sdcLineItems = new List<SdcLineItem>();
        // The SDC lines must add up to the cart total exactly, so the last line takes whatever is
        // left after the earlier lines. Example: subtotal 100, header discount 10, total 90, lines
        // 60 and 40. The first line's share is 0.6 × 10 = 6, so its amount is 54, and the last
        // line gets 90 − 54 = 36.
        decimal cumulativeDiscountAllocated = 0m;
        var subtotalForAllocation = cart.Subtotal;
        var headerDiscountForAllocation = sale.DiscountTotal;
        var totalForLast = cart.Total;
        for (var i = 0; i < cart.Items.Count; i++)
        {
            var item = cart.Items[i];
            decimal discountForLine;
            if (i == cart.Items.Count - 1)
                discountForLine = totalForLast - cumulativeDiscountAllocated;
            else if (headerDiscountForAllocation > 0 && subtotalForAllocation > 0)
            {
                var ratio = item.LineTotal / subtotalForAllocation;
                var allocatedHeaderDiscount = Math.Round(headerDiscountForAllocation * ratio, 2);
                discountForLine = item.LineTotal - allocatedHeaderDiscount;
            }
            else
                discountForLine = item.LineTotal;

            // A zero quantity falls back to the cart unit price to avoid dividing by zero. The
            // unit price is rounded to 2 places, so UnitPrice × Quantity can differ from
            // TaxIncludedAmount by rounding: 10.00 over 3 units gives 3.33.
            var unitPricePerDiscounted = item.Quantity != 0
                ? Math.Round(discountForLine / item.Quantity, 2)
                : item.UnitPrice;
            sdcLineItems.Add(new SdcLineItem(
                Gtin: item.Barcode,
                Name: item.ProductName,
                Quantity: item.Quantity,
                Labels: item.TaxLabel
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .ToList(),
                UnitPrice: unitPricePerDiscounted,
                TotalAmount: discountForLine));
            sale.Items[i].LineNet = discountForLine;
            cumulativeDiscountAllocated += discountForLine;
        }

        // Distribute cart total across payment methods.
        // The last method absorbs the remainder.
        var sdcPayments = new List<SdcPaymentItem>();
        var allocated = 0m;
        // Transfer and any unmapped type share the "Other" key, so they are summed into one SDC
        // payment. GroupBy keeps groups in the order they first appear, so the last group is the
        // method that appeared last.
        var byMethod = command.Payments
            .GroupBy(p => p.PaymentType switch
            {
                PaymentType.Cash => "Cash",
                PaymentType.Card => "Card",
                PaymentType.Prepaid => "ContactlessCard",
                PaymentType.Transfer => "Other",
                PaymentType.Cheques => "Cheques",
                PaymentType.BankCheque => "BankCheque",
                _ => "Other"
            })
            .ToList();

        // Only the earlier methods are capped at what is still unallocated, and the last method
        // gets the exact residue, so the payments always sum to cart.Total. Example: total 50,
        // card 30 then cash 40 gives card 30 and cash 20. If the earlier methods already cover the
        // total, the last one gets 0.
        for (var i = 0; i < byMethod.Count; i++)
        {
            var amount = byMethod[i].Sum(p => p.Amount);
            if (i == byMethod.Count - 1)
            {
                amount = cart.Total - allocated; // Residue goes to last method
            }
            else
            {
                amount = Math.Min(amount, cart.Total - allocated);
            }

            sdcPayments.Add(new SdcPaymentItem(
                Amount: amount,
                PaymentType: byMethod[i].Key));
            allocated += amount;
        }

        // If no payments at all (shouldn't happen after UI validation),
        // default to Cash with full total
        if (sdcPayments.Count == 0)
        {
            // With no payments the byMethod loop adds nothing, so the whole total is reported as
            // cash.
            sdcPayments = new List<SdcPaymentItem>
            {
                new(Amount: cart.Total, PaymentType: "Cash")
            };
        }

        // Invoice type: Normal or Training depending on the flag passed in
        // by the caller.
        var invoiceType = command.IsTrainingMode
            ? "Training"
            : "Normal";

        var request = new SdcInvoiceRequest(
            DateAndTimeOfIssue: DateTime.Now,
            Cashier: command.CashierName,
            BuyerId: command.BuyerId,
            BuyerCostCenterId: null,
            InvoiceType: invoiceType,
            TransactionType: "Sale",
            Payment: sdcPayments,
            Items: sdcLineItems);

        // Before creating the invoice, ask the SDC whether it already holds
        // an invoice for this request id and use that one if so.
        var requestId = Guid.NewGuid();

        // Payment summary stored on the FiscalInvoice for reporting.
        var paymentSummary = string.Join(", ",
            command.Payments.Select(p =>
                p.PaymentType == PaymentType.Cash
                    ? $"Cash: {p.Amount:F2}"
                    : p.PaymentType == PaymentType.Card
                        ? $"Card: {p.Reference} ({p.Amount:F2})"
                        : $"Other: {p.Amount:F2}"));

        // Change due: only when a cash payment is involved, the amount paid
        // beyond the cart total.
        var totalPaid = command.Payments.Sum(p => p.Amount);
        var hasCashPayment = command.Payments.Any(p => p.PaymentType == PaymentType.Cash);
        // Change is the overpayment of all payment types together, reported only if at least one
        // payment is cash. Example: total 47.50, card 20 and cash 30 gives 2.50 change.
        var cashChange = hasCashPayment ? Math.Max(0m, totalPaid - cart.Total) : 0m;

        try
        {
            SdcInvoiceResponse response;
            // A response the SDC already holds for this request id is reused instead of creating a
            // second invoice.
            var alreadyPaired = await _sdcClient.GetInvoiceByRequestIdAsync(requestId, cancellationToken);
            if (alreadyPaired is not null)
                response = alreadyPaired;
            else
                response = await _sdcClient.CreateInvoiceAsync(request, "fp-", cancellationToken, requestId);

            sale.Status = SaleStatus.Fiscalized;
            sale.FiscalizedAt = DateTime.UtcNow;
            // The sale is saved before the invoice record because FiscalInvoice.SaleId needs the
            // generated sale.Id.
            _dbContext.Sales.Add(sale);
            await _dbContext.SaveChangesAsync(cancellationToken);

            // Create FiscalInvoice record
            var fiscalInvoice = new FiscalInvoice
            {
                RequestId = requestId,
                InvoiceNumber = response.InvoiceNumber,
                InvoiceCounter = response.InvoiceCounter,
                InvoiceType = command.IsTrainingMode ? InvoiceType.Training : InvoiceType.Normal,
                TransactionType = TransactionType.Sale,
                TotalAmount = response.TotalAmount,
                SdcDateTime = response.SdcDateTime,
                VerificationUrl = response.VerificationUrl,
                VerificationQRCode = response.VerificationQRCode,
                Journal = response.Journal,
                BuyerId = command.BuyerId,
                CustomerId = command.CustomerId,
                CashierName = command.CashierName,
                CashierId = command.CashierId,
                SignedBy = response.SignedBy,
                Signature = response.Signature,
                Status = InvoiceStatus.Fiscalized,
                PaymentSummary = paymentSummary,
                SaleId = sale.Id,
                CreatedAt = DateTime.UtcNow
            };

            _dbContext.FiscalInvoices.Add(fiscalInvoice);
            await _dbContext.SaveChangesAsync(cancellationToken);

            // Push the just-fiscalized invoice in the background.
            // Fire-and-forget — never block the POS UI on a network round-trip.
            var fiscalInvoiceId = fiscalInvoice.Id;
            _ = Task.Run(async () =>
            {
                try { await _invoiceSyncService.PushInvoiceAsync(fiscalInvoiceId, CancellationToken.None); }
                catch { /* push failures are ignored */ }
            });

            // Clear cart
            _cartService.ClearCart();

            // Deduct stock
            await _inventoryService.DeductStockForSaleAsync(
                sale.Id, command.CashierId, cancellationToken);

            // Audit sales that carry a discount, before the drawer is opened.
            if (sale.DiscountTotal > 0 || sale.Items.Any(i => i.DiscountValue > 0))
            {
                await _auditLogger.LogAsync(
                    command.CashierId,
                    "FISCALIZE_SALE_WITH_DISCOUNT",
                    "Sale",
                    sale.Id.ToString(),
                    null,
                    new { sale.DiscountTotal, sale.CartDiscountValue, CartDiscountType = sale.CartDiscountType?.ToString() },
                    $"Sale {sale.Id} fiscalized with discount {sale.DiscountTotal}");
            }

            // Open the cash drawer for cash transactions. Wrapped so a drawer
            // failure cannot invalidate an invoice that has already been
            // FISCALIZED at the SDC — losing the kick is recoverable, losing
            // the sale is not.
            if (hasCashPayment)
            {
                try
                {
                    _cashDrawer.KickAsync();
                }
                catch
                {
                    // ignore — payment is recorded, drawer kick is best-effort
                }
            }

            return new FiscalizeSaleResponse(
                Success: true,
                SaleId: sale.Id,
                InvoiceNumber: response.InvoiceNumber,
                Journal: response.Journal,
                QRCodeBase64: response.VerificationQRCode,
                VerificationUrl: response.VerificationUrl,
                TotalAmount: response.TotalAmount,
                ChangeAmount: cashChange,
                PaymentSummary: paymentSummary);
        }
        catch (SdcValidationException ex)
        {
            // Each property/code pair becomes its own "Property: code" entry. If the exception
            // carries no codes, its message is used instead.
            var errorDetails = new List<string>();
            foreach (var err in ex.Errors)
            {
                foreach (var code in err.ErrorCodes)
                    errorDetails.Add($"{err.Property}: {code}");
            }
            var detailMessage = errorDetails.Count > 0
                ? $"SDC validation failed: {string.Join(", ", errorDetails)}"
                : $"SDC validation failed: {ex.Message}";

            // SaleId 0 and CashChange 0 tell the caller that no sale result was returned.
            // TotalAmount echoes the cart total because there is no SDC response to take it from.
            return new FiscalizeSaleResponse(
                Success: false,
                SaleId: 0,
                InvoiceNumber: null,
                Journal: null,
                QRCodeBase64: null,
                VerificationUrl: null,
                TotalAmount: cart.Total,
                ChangeAmount: 0,
                PaymentSummary: paymentSummary,
                ErrorMessage: detailMessage);
        }
        catch (SdcUnavailableException ex)
        {
            return new FiscalizeSaleResponse(
                Success: false,
                SaleId: 0,
                InvoiceNumber: null,
                Journal: null,
                QRCodeBase64: null,
                VerificationUrl: null,
                TotalAmount: cart.Total,
                ChangeAmount: 0,
                PaymentSummary: paymentSummary,
                ErrorMessage: $"SDC unavailable: {ex.Message}");
        }
        catch (SdcUnreachableException)
        {
            // The message is fixed text for the cashier; no exception details are shown.
            return new FiscalizeSaleResponse(
                Success: false,
                SaleId: 0,
                InvoiceNumber: null,
                Journal: null,
                QRCodeBase64: null,
                VerificationUrl: null,
                TotalAmount: cart.Total,
                ChangeAmount: 0,
                PaymentSummary: paymentSummary,
                ErrorMessage: "Fiscal device unreachable. Check that the SDC WiFi hotspot is on and within range, then try again.");
        }
    }
}
