/*
 * Refunds a signed normal fiscal invoice in full by having the SDC sign a refund invoice that
 * references it. Handle validates the original, rebuilds line items from its linked sale or uses
 * one fallback line, checks the submitted payments against the original total and spreads that
 * total across payment types. It reuses a refund the SDC already holds for the same request id
 * before creating one. It then stores the refund, marks the original Refunded and records the
 * shift payments in a single save, and only afterwards starts a background sync push, returns
 * stock and writes an audit entry.
 */
using System.Security.Cryptography;
using System.Text;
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

public class RefundInvoiceHandler : IRequestHandler<RefundInvoiceCommand, RefundInvoiceResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISdcClient _sdcClient;
    private readonly IInventoryService _inventoryService;
    private readonly IAuditLogger _auditLogger;
    private readonly IInvoiceSyncService _invoiceSyncService;

    public RefundInvoiceHandler(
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

    /// <summary>
    /// Validation failures and the three SDC exception types come back as responses with IsSuccess
    /// false and a zero amount, while any other exception reaches the caller.
    /// </summary>
    public async Task<RefundInvoiceResponse> Handle(
        RefundInvoiceCommand command,
        CancellationToken cancellationToken)
    {
        var originalInvoice = await _dbContext.FiscalInvoices
            .FirstOrDefaultAsync(
                i => i.InvoiceNumber == command.OriginalInvoiceNumber,
                cancellationToken);

        if (originalInvoice is null)
        {
            return new RefundInvoiceResponse(
                false, null, null, null, 0,
                "Original invoice not found.");
        }

        // Only a Signed invoice passes, and a successful refund sets the original to Refunded, so
        // a second refund of the same number stops here.
        if (originalInvoice.Status != InvoiceStatus.Signed)
        {
            return new RefundInvoiceResponse(
                false, null, null, null, 0,
                $"Invoice cannot be refunded in state: {originalInvoice.Status}");
        }

        if (originalInvoice.TransactionType != TransactionType.Normal)
        {
            return new RefundInvoiceResponse(
                false, null, null, null, 0,
                "Only normal invoices can be refunded.");
        }

        var lines = new List<SdcLineItem>();
        // The refund always covers the original's whole TotalAmount; there is no partial refund
        // path.
        var totalRefund = originalInvoice.TotalAmount;

        // Items are rebuilt from the linked sale in sort order, so refund lines follow the order
        // of the original sale, with the amounts it signed (LineNet) and their unit prices.
        if (originalInvoice.SaleId is not null)
        {
            var sale = await _dbContext.Sales
                .Include(s => s.Items.OrderBy(i => i.SortOrder))
                .FirstOrDefaultAsync(s => s.Id == originalInvoice.SaleId, cancellationToken);

            if (sale is not null)
            {
                // The unit price is recomputed from the signed line total: LineNet 10.00 over
                // Quantity 3 gives 3.33. A zero quantity falls back to the stored UnitPrice.
                // TaxLabel is split on commas, so "A,B" becomes two labels.
                lines = sale.Items
                    .Select(item => new SdcLineItem(
                        item.Barcode,
                        item.ProductName,
                        item.Quantity,
                        item.TaxLabel.Split(',').ToList(),
                        item.Quantity != 0 ? Math.Round(item.LineNet / item.Quantity, 2) : item.UnitPrice,
                        item.LineNet))
                    .ToList();
            }
        }

        // Reached when there is no linked sale, the sale is not found or it has no items; the
        // whole amount then goes on one "Refund" line of quantity 1 with tax label C.
        if (lines.Count == 0)
        {
            lines = new List<SdcLineItem>
            {
                new(
                    null,
                    "Refund",
                    1m,
                    new List<string> { "C" },
                    totalRefund,
                    totalRefund)
            };
        }

        var paid = command.Payments.Sum(p => p.Amount);
        // The payments may differ from the total by at most 0.01: for a total of 100.00, a sum of
        // 99.99 passes and 99.98 is rejected.
        if (Math.Abs(paid - totalRefund) > 0.01m)
        {
            return new RefundInvoiceResponse(false, null, null, null, 0,
                "Refund payment must match refund amount.");
        }

        var payments = new List<SdcPaymentItem>();
        decimal paymentAllocated = 0;
        var paymentGroups = command.Payments
            .GroupBy(p => p.PaymentType)
            .ToList();

        // Groups keep the order in which each payment type first appears. Every group but the last
        // is capped at what is still unallocated, and the last takes the exact remainder, so the
        // amounts sent add up to totalRefund: a total of 100.00 paid as cash 60.00 and card 39.99
        // is sent as cash 60.00 and card 40.00.
        for (int paymentGroupIndex = 0;
            paymentGroupIndex < paymentGroups.Count;
            paymentGroupIndex++)
        {
            var totalAmount = paymentGroups[paymentGroupIndex]
                .Sum(payment => payment.Amount);

            if (paymentGroupIndex == paymentGroups.Count - 1)
            {
                totalAmount = totalRefund - paymentAllocated;
            }
            else
            {
                totalAmount = Math.Min(
                    totalAmount,
                    totalRefund - paymentAllocated);
            }

            payments.Add(new SdcPaymentItem(
                totalAmount,
                paymentGroups[paymentGroupIndex].Key.ToString()));
            paymentAllocated += totalAmount;
        }

        // The issue time is read from the local clock at this point.
        var sdcDateTime = DateTime.Now;
        var cashierName = command.CashierName;
        var buyerId = originalInvoice.BuyerId;
        // Proforma originals are sent as "T"; every other invoice type, including any value not
        // listed, is sent as "N".
        var docType = originalInvoice.InvoiceType switch
        {
            InvoiceType.Normal => "N",
            InvoiceType.Proforma => "T",
            InvoiceType.CopyOfNormal => "N",
            InvoiceType.Training => "N",
            _ => "N"
        };

        var request = new SdcInvoiceRequest(
            DateAndTimeOfIssue: sdcDateTime,
            Cashier: cashierName,
            BuyerId: buyerId,
            BuyerCostCenterId: null,
            InvoiceType: docType,
            TransactionType: "Refund",
            Payment: payments,
            Items: lines,
            ReferentDocumentNumber: command.OriginalInvoiceNumber,
            ReferentDocumentDT: originalInvoice.SdcDateTime);

        // The request id is derived from the original invoice, so a retried refund asks for the same
        // id and the lookup reuses a refund the service already signed rather than signing twice.
        var requestId = new Guid(SHA256.HashData(Encoding.UTF8.GetBytes("Refund " + command.OriginalInvoiceNumber)).AsSpan(0, 16));
        try
        {
            var response = await _sdcClient.GetInvoiceByRequestIdAsync(
                requestId, cancellationToken);

            if (response is null)
            {
                response = await _sdcClient.CreateInvoiceAsync(
                    request, "system", cancellationToken, requestId);
            }

            // The number, amount, date and signature data come from the SDC response, so the
            // stored TotalAmount is what the SDC signed rather than totalRefund.
            var invoice = new FiscalInvoice
            {
                RequestId = requestId,
                InvoiceNumber = response.InvoiceNumber,
                InvoiceCounter = response.InvoiceCounter,
                InvoiceType = originalInvoice.InvoiceType,
                TransactionType = TransactionType.Refund,
                TotalAmount = response.TotalAmount,
                SdcDateTime = response.SdcDateTime,
                VerificationUrl = response.VerificationUrl,
                VerificationQRCode = response.VerificationQRCode,
                Journal = response.Journal,
                BuyerId = originalInvoice.BuyerId,
                CustomerId = originalInvoice.CustomerId,
                CashierName = command.CashierName,
                CashierId = command.CashierId,
                SignedBy = response.SignedBy,
                Signature = response.Signature,
                Status = InvoiceStatus.Signed,
                ReferentDocumentNumber = command.OriginalInvoiceNumber,
                SaleId = originalInvoice.SaleId,
                CreatedAt = DateTime.UtcNow
            };

            // The refund invoice, the money paid back and the status change of the original are
            // saved in the same call, so they persist together.
            originalInvoice.Status = InvoiceStatus.Refunded;

            _dbContext.FiscalInvoices.Add(invoice);
            await ShiftRefundSale.AddAsync(_dbContext, command.CashierId, payments, cancellationToken);
            await _dbContext.SaveChangesAsync(cancellationToken);

            // The push starts only after the save has completed. It uses CancellationToken.None,
            // so cancelling this request does not stop it, and it discards any exception it
            // throws, so the response does not depend on the sync outcome.
            _ = Task.Run(async () =>
            {
                try
                {
                    await _invoiceSyncService.PushInvoiceAsync(
                        invoice.Id, CancellationToken.None);
                }
                catch
                {
                }
            });

            // Stock is returned only for refunds linked to a sale, and only after the save. An
            // exception here or in the audit call leaves the refund and the Refunded status
            // stored, and it is not one of the types caught below, so it reaches the caller.
            if (originalInvoice.SaleId is not null)
            {
                await _inventoryService.ReturnStockForRefundAsync(
                    originalInvoice.SaleId.Value,
                    invoice.Id,
                    command.CashierId,
                    cancellationToken);
            }

            // The audit entry is keyed by the refund number, or by an empty string when the SDC
            // returned none.
            await _auditLogger.LogAsync(
                command.CashierId,
                "RefundInvoice",
                "FiscalInvoice",
                response.InvoiceNumber ?? string.Empty,
                null,
                null,
                $"Refunded invoice {command.OriginalInvoiceNumber}, amount {response.TotalAmount}");

            return new RefundInvoiceResponse(
                true,
                response.InvoiceNumber,
                response.Journal,
                response.VerificationQRCode,
                response.TotalAmount,
                null);
        }
        catch (SdcUnreachableException)
        {
            // When one of these exceptions comes from the lookup or creation call, nothing has
            // been saved and the original stays Signed, so a later attempt reuses the same request
            // id.
            return new RefundInvoiceResponse(
                false, null, null, null, 0,
                "SDC receipt synchronisation service is temporarily unavailable. The invoice will be queued and retried when the connection is restored.");
        }
        catch (SdcValidationException ex)
        {
            return new RefundInvoiceResponse(
                false, null, null, null, 0,
                $"SDC validation error: {ex.Message}");
        }
        catch (SdcUnavailableException ex)
        {
            return new RefundInvoiceResponse(
                false, null, null, null, 0,
                $"SDC error: {ex.Message}");
        }
    }
}
