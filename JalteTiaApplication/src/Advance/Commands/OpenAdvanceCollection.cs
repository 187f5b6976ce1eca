/*
 * Records an advance-collection sale as a signed fiscal invoice. The handler checks the command,
 * builds a request from the cashier, the optional customer, the line items and the payments, and
 * sends it through _sdcClient. It then stores the signed result as a FiscalInvoice, starts an
 * optional background push, writes an audit entry and returns the signed numbers. The validator
 * covers the command's basic shape, while the handler adds the totals check. The invoice must be
 * saved before the push and audit steps, because both use its Id.
 */
using JalteTia.Application.Advance.Models;
using JalteTia.Application.Common.Hash;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Advance.Commands;

public class OpenAdvanceCollectionHandler : IRequestHandler<OpenAdvanceCollectionCommand, OpenAdvanceCollectionResponse>
{
    private readonly IJalteTiaDbContext   _dbContext;
    private readonly ISdcClient           _sdcClient;
    private readonly IAuditLogger         _auditLogger;
    /// <summary>
    /// Optional dependency: when none is supplied, the background push after saving is skipped.
    /// </summary>
    private readonly IInvoiceSyncService? _invoiceSyncService;

    public OpenAdvanceCollectionHandler(
        IJalteTiaDbContext   dbContext,
        ISdcClient           sdcClient,
        IAuditLogger         auditLogger,
        IInvoiceSyncService? invoiceSyncService = null)
    {
        _dbContext         = dbContext;
        _sdcClient         = sdcClient;
        _auditLogger       = auditLogger;
        _invoiceSyncService = invoiceSyncService;
    }

    public async Task<OpenAdvanceCollectionResponse> Handle(
        OpenAdvanceCollectionCommand command,
        CancellationToken            cancellationToken)
    {
        if (command.Items.Count == 0)
            throw new InvalidOperationException("A fiscal advance must have at least one line item.");

        var lineTotal = command.Items.Sum(i => i.Total);
        var payTotal  = command.Payments.Sum(p => p.Amount);
        // A gap of up to one cent is tolerated. For example, lines of 100.00 against payments of
        // 100.01 pass, but 100.02 throws.
        if (Math.Abs(lineTotal - payTotal) > 0.01m)
            throw new InvalidOperationException("Line total does not match payment total.");

        // FirstAsync throws when no cashier has this Id, so an unknown cashier stops the command
        // before anything is signed or saved.
        var cashier = await _dbContext.Cashiers
            .FirstAsync(c => c.Id == command.CashierId, cancellationToken);

        string? buyerTaxId = null;
        if (command.CustomerId is { } custId)
        {
            var buyer = await _dbContext.Customers
                .FirstOrDefaultAsync(c => c.Id == custId, cancellationToken);
            // A customer Id with no matching record leaves buyerTaxId null instead of failing.
            buyerTaxId = buyer?.TaxId;
        }

        var sdcItems = command.Items.Select(i => new SdcLineItem(
            i.Gtin,
            i.Name,
            i.Quantity,
            new List<string> { i.Label },
            i.UnitPrice,
            i.Total
        )).ToList();

        var sdcPayments = command.Payments.Select(p => new SdcPaymentItem(
            p.Amount,
            p.PaymentType.ToString().ToUpperInvariant()
        )).ToList();

        var sdcRequest = new SdcInvoiceRequest(
            DateTime.Now,
            cashier.Name,
            buyerTaxId,
            null,
            "Advance",
            "Sale",
            sdcPayments,
            sdcItems
        );

        // Signing happens before any database write, so a failure here leaves nothing stored. The
        // stored and returned TotalAmount comes from this response, not from the locally summed
        // lineTotal.
        var sdcResponse = await _sdcClient.CreateInvoiceAsync(sdcRequest, "HeadOfficeSdc", cancellationToken);

        var invoice = new FiscalInvoice
        {
            RequestId            = Guid.NewGuid(),
            InvoiceNumber        = sdcResponse.InvoiceNumber,
            InvoiceCounter       = sdcResponse.InvoiceCounter,
            InvoiceType          = InvoiceType.OperationalAdvanceCollection,
            TransactionType      = TransactionType.Sale,
            TotalAmount          = sdcResponse.TotalAmount,
            SdcDateTime          = sdcResponse.SdcDateTime,
            VerificationUrl      = sdcResponse.VerificationUrl,
            VerificationQRCode   = sdcResponse.VerificationQRCode,
            Journal              = sdcResponse.Journal,
            BuyerId              = buyerTaxId,
            CustomerId           = command.CustomerId,
            CashierId            = command.CashierId,
            CashierName          = cashier.Name,
            PaymentSummary       = string.Join(" | ", command.Payments.Select(p => $"{p.PaymentType.ToString().ToUpperInvariant()}:{p.Amount:F2}")),
            SignedBy             = sdcResponse.SignedBy,
            Signature            = sdcResponse.Signature,
            Status               = InvoiceStatus.Valid,
            ReferentDocumentNumber = null,
            CreatedAt            = DateTime.UtcNow
        };

        _dbContext.FiscalInvoices.Add(invoice);
        // Saving first lets the following steps read invoice.Id from the stored entity.
        await _dbContext.SaveChangesAsync(cancellationToken);

        if (_invoiceSyncService is not null)
        {
            // Only the Id is captured for the background task. CancellationToken.None and the
            // empty catch keep a cancelled request or a failed push from affecting this response.
            var invoiceId = invoice.Id;
            _ = Task.Run(async () => { try { await _invoiceSyncService.PushInvoiceAsync(invoiceId, CancellationToken.None); } catch { } });
        }

        // The audit runs after the save, so if it throws, the invoice is already stored and the
        // push may already be running.
        await _auditLogger.LogAsync(
            command.CashierId,
            "InvoiceCreated",
            "OperationalAdvanceCollection",
            invoice.Id.ToString(),
            null,
            new { command.CustomerId, invoice.InvoiceNumber, invoice.TotalAmount }
        );

        return new OpenAdvanceCollectionResponse(
            invoice.Id,
            sdcResponse.InvoiceNumber,
            sdcResponse.Journal,
            sdcResponse.VerificationQRCode,
            sdcResponse.VerificationUrl,
            sdcResponse.TotalAmount
        );
    }
}

public class OpenAdvanceCollectionValidator : AbstractValidator<OpenAdvanceCollectionCommand>
{
    public OpenAdvanceCollectionValidator()
    {
        // These rules mirror the handler's own checks, but the handler still enforces non-empty
        // items in case validation is bypassed.
        RuleFor(x => x.CashierId).GreaterThan(0);
        RuleFor(x => x.Items).NotEmpty();
        RuleFor(x => x.Payments).NotEmpty();
    }
}
