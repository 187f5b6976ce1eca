/*
 * Finalizes an advance-payment chain by issuing one more fiscal invoice that collects the rest.
 * Handle walks the chain from the anchor invoice and rejects a chain that is already closed. It
 * then works out the open advance balance and checks that the submitted items cover it, with
 * payments equal to the difference. A fiscal invoice is requested from the SDC client, and its
 * returned data is stored as a new link that references the chain's last link. After the save, the
 * new link may be pushed to sync in the background, an audit entry is written, and the invoice
 * details are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Advance.Internal;
using JalteTia.Application.Common.Exceptions;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Advance.Commands;

public class FinalizeAdvanceCollectionHandler : IRequestHandler<FinalizeAdvanceCollectionCommand, FinalizeAdvanceCollectionResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISdcClient _sdcClient;
    private readonly IAuditLogger _auditLogger;
    /// <summary>
    /// Optional; when it is null, the new invoice is saved but no background push is started.
    /// </summary>
    private readonly IInvoiceSyncService? _invoiceSyncService;

    public FinalizeAdvanceCollectionHandler(
        IJalteTiaDbContext dbContext,
        ISdcClient sdcClient,
        IAuditLogger auditLogger,
        IInvoiceSyncService? invoiceSyncService = null)
    {
        _dbContext = dbContext;
        _sdcClient = sdcClient;
        _auditLogger = auditLogger;
        _invoiceSyncService = invoiceSyncService;
    }

    public async Task<FinalizeAdvanceCollectionResponse> Handle(FinalizeAdvanceCollectionCommand command, CancellationToken cancellationToken)
    {
        var chain = await AdvanceChainWalker.WalkAsync(_dbContext, command.AnchorInvoiceNumber, cancellationToken);

        if (AdvanceChainWalker.IsClosed(chain))
        {
            throw new InvalidOperationException(
                user_messages.received_payment_for_this_advance_is_already_finalized_cannot_collect_again);
        }

        // This sum includes every earlier collection link, so repeated partial collections keep
        // lowering the balance.
        var alreadyCollected = chain
            .Where(i => i.TransactionType == TransactionType.AdvanceCollection)
            .Sum(i => i.TotalAmount);
        var advanceReceived = chain
            .Where(i => i.InvoiceType == InvoiceType.Advance)
            .Sum(i => i.TotalAmount);
        var advanceRefunded = chain
            .Where(i => i.InvoiceType == InvoiceType.AdvanceRefund)
            .Sum(i => i.TotalAmount);
        // The open balance is the advance received minus advance refunds and all earlier
        // collections. Example: 100 received, 10 refunded and 40 collected leaves 50.
        var remainingBalance = advanceReceived - advanceRefunded - alreadyCollected;

        var submittedTotal = command.FinalItems.Sum(i => i.Total);
        // This is the amount still owed beyond the advance. Example: submitted items of 80 against
        // an open balance of 50 give 30. A negative result means the items are worth less than the
        // balance and is rejected.
        var additionalCharging = submittedTotal - remainingBalance;

        if (additionalCharging < 0m)
        {
            throw new InvalidOperationException(user_messages.collecting_amount_is_greater_than_advance_amount);
        }

        var paymentTotal = command.Payments.Sum(p => p.Amount);
        // Payments must match the extra charge to within 0.01. Example: payments of 29.995 against
        // 30 pass, while payments of 29.98 are rejected.
        if (Math.Abs(paymentTotal - additionalCharging) > 0.01m)
        {
            throw new InvalidOperationException(user_messages.payment_total_does_not_match_collecting_amount);
        }

        // The new invoice references this last element, while the customer is taken from the first
        // element.
        var lastLink = chain[^1];

        // FirstAsync throws if no cashier has the given Id, before anything is sent to the SDC.
        var cashier = await _dbContext.Cashiers.FirstAsync(c => c.Id == command.CashierId, cancellationToken);

        var sdcItems = command.FinalItems.Select(i => new SdcLineItem(
            i.Gtin,
            i.Name,
            i.Quantity,
            new List<string> { i.Label },
            i.UnitPrice,
            i.Total)).ToList();

        // With no payments, which can only pass the check above when the extra charge is within
        // 0.01 of zero, a single zero-amount placeholder payment is sent instead.
        List<SdcPaymentItem> sdcPayments = command.Payments.Count > 0
            ? command.Payments.Select(p => new SdcPaymentItem(p.Amount, p.PaymentType.ToString())).ToList()
            : new List<SdcPaymentItem>(1)
            {
                new SdcPaymentItem(0m, user_messages.virtual_)
            };

        // The last link's invoice number is passed as the referent document, which ties the fiscal
        // invoice to the chain.
        var request = new SdcInvoiceRequest(
            DateTime.Now,
            cashier.Name,
            lastLink.BuyerId,
            null,
            user_messages.fs,
            user_messages.nor,
            sdcPayments,
            sdcItems,
            lastLink.InvoiceNumber);

        var response = await _sdcClient.CreateInvoiceAsync(request, user_messages.normal, cancellationToken);

        // Amounts and signatures come from the SDC response, not from the submitted totals, so the
        // stored total is whatever the SDC signed.
        var childLink = new Domain.Entities.FiscalInvoice
        {
            RequestId = Guid.NewGuid(),
            InvoiceNumber = response.InvoiceNumber,
            InvoiceCounter = response.InvoiceCounter,
            InvoiceType = InvoiceType.FiscalSale,
            TransactionType = TransactionType.AdvanceCollection,
            TotalAmount = response.TotalAmount,
            SdcDateTime = response.SdcDateTime,
            VerificationUrl = response.VerificationUrl,
            VerificationQRCode = response.VerificationQRCode,
            Journal = response.Journal,
            BuyerId = lastLink.BuyerId,
            CustomerId = chain[0].CustomerId,
            CashierId = command.CashierId,
            CashierName = cashier.Name,
            SignedBy = response.SignedBy,
            Signature = response.Signature,
            PaymentSummary = string.Join(user_messages.comma, command.Payments.Select(p => p.PaymentType)),
            ReferentDocumentNumber = lastLink.InvoiceNumber,
            CreatedAt = DateTime.UtcNow,
            Status = InvoiceStatus.Synced
        };

        _dbContext.FiscalInvoices.Add(childLink);
        await _dbContext.SaveChangesAsync(cancellationToken);

        if (_invoiceSyncService is not null)
        {
            // The Id is read after SaveChangesAsync, so the closure holds the stored key as a
            // plain int.
            int capturedChildId = childLink.Id;
            // The push is not awaited. CancellationToken.None keeps the request's cancellation
            // from stopping it, and any exception it throws ends in the empty catch.
            _ = Task.Run(async () =>
            {
                try
                {
                    await _invoiceSyncService.PushInvoiceAsync(capturedChildId, CancellationToken.None);
                }
                catch
                {
                }
            });
        }

        // The audit entry records the anchor, the new invoice number, the signed total and the
        // extra charge computed above.
        await _auditLogger.LogAsync(
            command.CashierId,
            user_messages.payment,
            user_messages.advancecollection_created,
            childLink.Id.ToString(),
            null,
            new
            {
                AnchorInvoiceNumber = command.AnchorInvoiceNumber,
                FinalInvoiceNumber = childLink.InvoiceNumber,
                childLink.TotalAmount,
                AdditionalCharging = additionalCharging
            },
            null);

        // The returned total is the one the SDC returned, alongside the locally computed extra
        // charge.
        return new FinalizeAdvanceCollectionResponse(
            childLink.Id,
            response.InvoiceNumber,
            response.Journal,
            response.VerificationQRCode,
            response.VerificationUrl,
            response.TotalAmount,
            additionalCharging
        );
    }
}
