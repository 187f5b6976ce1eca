/*
 * Cancels an issued fiscal invoice by asking the signing service for a cancellation invoice that
 * references it. It rebuilds line and payment items from the linked sale, or falls back to one
 * line and one cash payment for the invoice total. The request id comes from the original invoice
 * number, so an already signed result is fetched and reused instead of signed again. After
 * signing, it stores the new invoice, marks the original cancelled and records the refund in one
 * save. It then pushes the new invoice in the background, returns stock and writes an audit entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Common.Exceptions;
using JalteTia.Application.Inventory;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Fiscalization.Commands;

public class CancelInvoiceHandler : IRequestHandler<CancelInvoiceCommand, CancelInvoiceResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISdcClient _sdcClient;
    private readonly IInventoryService _inventoryService;
    private readonly IAuditLogger _auditLogger;
    private readonly IInvoiceSyncService _invoiceSyncService;

    public CancelInvoiceHandler(
        IJalteTiaDbContext dbContext,
        ISdcClient sdcClient,
        IInventoryService inventoryService,
        IAuditLogger auditLogger,
        IInvoiceSyncService invoiceSyncService)
    {
        _dbContext = dbContext;
        _sdcClient = sdcClient;
        _inventoryService = inventoryService;
        _auditLogger = auditLogger;
        _invoiceSyncService = invoiceSyncService;
    }

    public async Task<CancelInvoiceResponse> Handle(CancelInvoiceCommand command, CancellationToken cancellationToken)
    {
        var invoice = await _dbContext.FiscalInvoices
            .FirstOrDefaultAsync(i => i.InvoiceNumber == command.OriginalInvoiceNumber, cancellationToken);

        if (invoice == null)
            return new CancelInvoiceResponse(false, null, null, "Invoice to cancel not found");

        // Any status other than Issued is rejected, so once a cancellation has been saved, a
        // second request for the same invoice fails here because the original is now Cancelled.
        if (invoice.Status != InvoiceStatus.Issued)
            return new CancelInvoiceResponse(false, null, null, $"Only issued invoices can be cancelled. Current status: {invoice.Status}");

        var lineItems = new List<SdcLineItem>();
        // This default of one cash payment for the whole invoice total stays in use when there is
        // no linked sale or the sale is not found.
        var paymentItems = new List<SdcPaymentItem> { new SdcPaymentItem(invoice.TotalAmount, "Cash") };
        Sale? sale = null;
        
        if (invoice.SaleId.HasValue)
        {
            sale = await _dbContext.Sales
                .Include(s => s.Items.OrderBy(i => i.SortOrder))
                .Include(s => s.Payments)
                .FirstOrDefaultAsync(s => s.Id == invoice.SaleId.Value, cancellationToken);
                
            if (sale != null)
            {
                // The unit price is derived from the signed line amount, for example LineNet 10.00
                // and quantity 3 give 3.33, while the line total stays 10.00, so price times
                // quantity can differ from the total by rounding; quantity 0 falls back to the
                // stored UnitPrice.
                lineItems = sale.Items.Select(item => new SdcLineItem(
                    null,
                    item.ProductName,
                    item.Quantity,
                    new List<string> { item.TaxLabel },
                    // The amounts the sale signed (LineNet) and their unit prices.
                    item.Quantity != 0 ? Math.Round(item.LineNet / item.Quantity, 2) : item.UnitPrice,
                    item.LineNet
                )).ToList();

                // Payments are grouped by the text of their type, so two card payments become one
                // entry; the loop below makes the amounts add up to exactly sale.Total.
                var grouped = sale.Payments.GroupBy(p => p.PaymentType.ToString()).ToList();
                paymentItems = new List<SdcPaymentItem>();
                decimal accumulated = 0;
                for (int i = 0; i < grouped.Count; i++)
                {
                    decimal amount;
                    // Every group but the last takes its own sum capped at what remains, and the
                    // last takes whatever remains: Total 100 with Cash 60 and Card 50 gives Cash
                    // 60 and Card 40, while Cash 120 and Card 10 gives Cash 100 and Card 0.
                    if (i == grouped.Count - 1)
                    {
                        amount = sale.Total - accumulated;
                    }
                    else
                    {
                        amount = Math.Min(grouped[i].Sum(p => p.Amount), sale.Total - accumulated);
                    }
                    paymentItems.Add(new SdcPaymentItem(amount, grouped[i].Key));
                    accumulated += amount;
                }

                // A sale with no payments leaves the list empty, so the single cash payment of the
                // invoice total is restored.
                if (paymentItems.Count == 0)
                {
                    paymentItems = new List<SdcPaymentItem> { new SdcPaymentItem(invoice.TotalAmount, "Cash") };
                }
            }
        }

        // Without a sale, or with a sale that has no items, the service still gets one line:
        // quantity 1, the fixed label as written, and the invoice total as both price and total.
        if (lineItems.Count == 0)
        {
            lineItems = new List<SdcLineItem>
            {
                new SdcLineItem(
                    null,
                    "Cancellation",
                    1,
                    new List<string> { "25%" },
                    invoice.TotalAmount,
                    invoice.TotalAmount
                )
            };
        }

        // The buyer code is chosen from the invoice type, and the original invoice number and its
        // signing time are passed as the referenced document.
        var sdcRequest = new SdcInvoiceRequest(
            DateTime.Now,
            command.CashierName,
            invoice.BuyerId,
            null,
            invoice.InvoiceType == InvoiceType.B2B ? "Tpn" : "Pol",
            "C",
            paymentItems,
            lineItems,
            command.OriginalInvoiceNumber,
            invoice.SdcDateTime
        );

        // The request id is derived from the original invoice, so a retried cancellation asks for
        // the same id and the lookup below reuses one the signing service already signed.
        var requestId = new Guid(SHA256.HashData(Encoding.UTF8.GetBytes("Cancel " + command.OriginalInvoiceNumber)).AsSpan(0, 16));
        try
        {
            // When an earlier attempt was already signed, its response is used as is, so the
            // stored numbers and amounts come from that response rather than from sdcRequest.
            var existingResult = await _sdcClient.GetInvoiceByRequestIdAsync(requestId, cancellationToken);
            SdcInvoiceResponse sdcResult;

            if (existingResult != null)
            {
                sdcResult = existingResult;
            }
            else
            {
                sdcResult = await _sdcClient.CreateInvoiceAsync(sdcRequest, command.CashierName, cancellationToken, requestId);
            }

            // Number, counter, total, time, signature and journal come from the service response;
            // buyer, customer, type and sale are copied from the original invoice.
            var cancellationInvoice = new FiscalInvoice
            {
                RequestId = requestId,
                InvoiceNumber = sdcResult.InvoiceNumber,
                InvoiceCounter = sdcResult.InvoiceCounter,
                InvoiceType = invoice.InvoiceType,
                TransactionType = TransactionType.Cancellation,
                TotalAmount = sdcResult.TotalAmount,
                SdcDateTime = sdcResult.SdcDateTime,
                VerificationUrl = sdcResult.VerificationUrl,
                VerificationQRCode = sdcResult.VerificationQRCode,
                Journal = sdcResult.Journal,
                BuyerId = invoice.BuyerId,
                CustomerId = invoice.CustomerId,
                CashierName = command.CashierName,
                CashierId = command.CashierId,
                SignedBy = sdcResult.SignedBy,
                Signature = sdcResult.Signature,
                Status = InvoiceStatus.Issued,
                ReferentDocumentNumber = command.OriginalInvoiceNumber,
                SaleId = invoice.SaleId,
                CreatedAt = DateTime.UtcNow
            };

            // Mark original invoice as cancelled
            invoice.Status = InvoiceStatus.Cancelled;

            // The new invoice, the money paid back and the status change on the original are saved
            // in one SaveChangesAsync call, so all are persisted together or none is.
            _dbContext.FiscalInvoices.Add(cancellationInvoice);
            // Refund entries are built from paymentItems and added before the save, so the amounts
            // recorded match what was sent for signing.
            await ShiftRefundSale.AddAsync(_dbContext, command.CashierId, paymentItems, cancellationToken);
            await _dbContext.SaveChangesAsync(cancellationToken);

            // Fire-and-forget invoice push
            _ = Task.Run(async () =>
            {
                // This runs after the save, so the invoice exists in the store when it is pushed;
                // CancellationToken.None and the empty catch keep a push failure from following
                // the request's cancellation or reaching the caller.
                try { await _invoiceSyncService.PushInvoiceAsync(cancellationInvoice.Id, CancellationToken.None); }
                catch { }
            });

            // Return stock to inventory for the items of the sale
            if (invoice.SaleId.HasValue)
            {
                // Stock return runs after the save, so an exception here propagates to the caller
                // with the cancellation already signed and stored.
                await _inventoryService.ReturnStockForRefundAsync(
                    invoice.SaleId.Value,
                    cancellationInvoice.Id,
                    command.CashierId,
                    cancellationToken);
            }

            // The audit entry is keyed by the new invoice number, or an empty string when it is
            // null, and records the original number with the original invoice's total.
            await _auditLogger.LogAsync(
                command.CashierId,
                "FiscalInvoiceCancelled",
                "FiscalInvoice",
                sdcResult.InvoiceNumber ?? string.Empty,
                newValue: $"Original: {command.OriginalInvoiceNumber}, Amount: {invoice.TotalAmount}");

            return new CancelInvoiceResponse(
                true,
                sdcResult.InvoiceNumber,
                sdcResult.Journal
            );
        }
        catch (SdcUnreachableException)
        {
            // When these exceptions come from the two signing calls, nothing has been saved yet,
            // so the original stays Issued and a retry asks for the same request id.
            return new CancelInvoiceResponse(false, null, null, "SDC service is unreachable.");
        }
        catch (SdcValidationException ex)
        {
            return new CancelInvoiceResponse(false, null, null, $"SDC validation error: {ex.Message}");
        }
        catch (SdcUnavailableException ex)
        {
            return new CancelInvoiceResponse(false, null, null, $"SDC unavailable: {ex.Message}");
        }
    }
}
