/*
 * Issues an advance-refund fiscal invoice against an existing advance chain found from the
 * command's anchor invoice number. It rejects a closed chain and any mismatch between item and
 * payment totals. It then sends a refund request referencing the chain's last invoice to the SDC
 * client. It stores the signed result, optionally starts a background sync push, writes an audit
 * entry and returns the SDC's invoice data. The save runs before the push and the audit entry, so
 * both can use the generated invoice Id.
 */
using System.Runtime.InteropServices;
using JalteTia.Application.Advance.Internal;
using JalteTia.Application.Advance.Models;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Sync;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Advance.Commands;

/// <summary>
/// invoiceSyncService is optional; when it is null, the handler skips the background push.
/// </summary>
public class AddAdvanceRefundHandler(
    IJalteTiaDbContext dbContext,
    ISdcClient sdcClient,
    IAuditLogger auditLogger,
    IInvoiceSyncService? invoiceSyncService = null)
    : IRequestHandler<AddAdvanceRefundCommand, AddAdvanceRefundResponse>
{
    public async Task<AddAdvanceRefundResponse> Handle(AddAdvanceRefundCommand command, CancellationToken cancellationToken)
    {
        var chain = await AdvanceChainWalker.WalkAsync(dbContext, command.AnchorInvoiceNumber, cancellationToken);

        if (AdvanceChainWalker.IsClosed(chain))
            throw new InvalidOperationException("Advance is fully refunded. Nothing remaining to apply this credit against.");

        // The refund references the last invoice in the chain, while CustomerId further down is
        // taken from the first element.
        var latest = chain[^1];
        var itemsSum = command.Items.Sum(i => i.Total);
        var paymentSum = command.Payments.Sum(p => p.Amount);
        // The check is strictly greater than 0.01, so items 100.00 against payments 100.01 pass,
        // while 100.02 throws.
        if (Math.Abs(itemsSum - paymentSum) > 0.01m)
            throw new InvalidOperationException("Sum of items must equal sum of payments within 0.01.");

        // FirstAsync throws when no cashier has this Id, so an unknown cashier stops the handler
        // before any SDC request is sent.
        var cashier = await dbContext.Cashiers.FirstAsync(c => c.Id == command.CashierId, cancellationToken);

        // Each line item carries its single label wrapped in a one-element list.
        var sdcItems = command.Items.Select(i => new SdcLineItem(
            i.Gtin, i.Name, i.Quantity, new List<string> { i.Label }, i.UnitPrice, i.Total)).ToList();

        var sdcPayments = command.Payments.Select(p => new SdcPaymentItem(
            p.Amount, p.PaymentType.ToString())).ToList();

        var sdcRequest = new SdcInvoiceRequest(
            DateAndTimeOfIssue: DateTime.Now,
            Cashier: cashier.Name,
            BuyerId: latest.BuyerId,
            BuyerCostCenterId: null,
            InvoiceType: "ADVANCE-REFUND",
            TransactionType: "Refund",
            Payment: sdcPayments,
            Items: sdcItems,
            ReferentDocumentNumber: latest.InvoiceNumber);

        // The invoice number, counter, total, signature and journal stored below all come from
        // this SDC response rather than from the command.
        var sdcResponse = await sdcClient.CreateInvoiceAsync(sdcRequest, "context", cancellationToken);

        var refundInvoice = new FiscalInvoice
        {
            RequestId = Guid.NewGuid(),
            InvoiceNumber = sdcResponse.InvoiceNumber,
            InvoiceCounter = sdcResponse.InvoiceCounter,
            InvoiceType = InvoiceType.AdvanceRefund,
            TransactionType = TransactionType.Sale,
            TotalAmount = sdcResponse.TotalAmount,
            SdcDateTime = sdcResponse.SdcDateTime,
            VerificationUrl = sdcResponse.VerificationUrl,
            VerificationQRCode = sdcResponse.VerificationQRCode,
            Journal = sdcResponse.Journal,
            BuyerId = latest.BuyerId,
            CustomerId = chain[0].CustomerId,
            CashierId = command.CashierId,
            CashierName = cashier.Name,
            SignedBy = sdcResponse.SignedBy,
            Signature = sdcResponse.Signature,
            Status = InvoiceStatus.Submitted,
            PaymentSummary = string.Join(", ", command.Payments.Select(p => $"{p.PaymentType}:{p.Amount}")),
            ReferentDocumentNumber = latest.InvoiceNumber,
            CreatedAt = DateTime.UtcNow
        };

        dbContext.FiscalInvoices.Add(refundInvoice);
        await dbContext.SaveChangesAsync(cancellationToken);

        // fire-and-forget push
        if (invoiceSyncService != null)
        {
            // Only the Id is copied into the background task, and the empty catch means a failed
            // push never reaches the caller or blocks the audit entry.
            var invoiceId = refundInvoice.Id;
            _ = Task.Run(async () =>
            {
                try { await invoiceSyncService.PushInvoiceAsync(invoiceId); }
                catch { }
            });
        }

        await auditLogger.LogAsync(
            cashierId: command.CashierId,
            eventType: "AdvanceRefund",
            entityType: "FiscalInvoice",
            entityId: refundInvoice.Id.ToString(),
            oldValue: null,
            newValue: new { Anchor = command.AnchorInvoiceNumber, RefundInvoice = refundInvoice.InvoiceNumber, Total = refundInvoice.TotalAmount });

        // Apart from the locally generated Id, every returned value is read from the SDC response.
        return new AddAdvanceRefundResponse(
            refundInvoice.Id,
            sdcResponse.InvoiceNumber,
            sdcResponse.Journal,
            sdcResponse.VerificationQRCode,
            sdcResponse.VerificationUrl,
            sdcResponse.TotalAmount);
    }
}
