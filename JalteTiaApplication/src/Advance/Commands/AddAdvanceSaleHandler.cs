/*
 * Records a further advance payment against an existing advance chain. The handler walks the chain
 * from the anchor invoice and rejects closed chains or item totals that do not match the payments.
 * It then sends an advance sale request through _sdcClient and stores the returned invoice as
 * Pending. After saving, it optionally pushes the invoice for sync in the background and writes an
 * audit entry. The validator holds field-level rules for the same command.
 */
using JalteTia.Application.Advance.Internal;
using JalteTia.Application.Advance.Models;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Advance.Commands;

public class AddAdvanceSaleHandler : IRequestHandler<AddAdvanceSaleCommand, AddAdvanceSaleResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISdcClient _sdcClient;
    private readonly IAuditLogger _auditLogger;
    private readonly IInvoiceSyncService? _invoiceSyncService;

    public AddAdvanceSaleHandler(
        IJalteTiaDbContext dbContext, ISdcClient sdcClient, IAuditLogger auditLogger,
        IInvoiceSyncService? invoiceSyncService = null)
    {
        _dbContext = dbContext;
        _sdcClient = sdcClient;
        _auditLogger = auditLogger;
        _invoiceSyncService = invoiceSyncService;
    }

    public async Task<AddAdvanceSaleResponse> Handle(AddAdvanceSaleCommand command, CancellationToken cancellationToken)
    {
        // Resolve origin through prior 0AS — chains in FIFO order, oldest first
        List<FiscalInvoice> chain;
        // Any InvalidOperationException from the walk is replaced by one naming the anchor number,
        // so a missing anchor and a non-originating anchor produce the same message.
        try
        {
            chain = await AdvanceChainWalker.WalkAsync(_dbContext, command.AnchorInvoiceNumber, cancellationToken);
        }
        catch (InvalidOperationException)
        {
            throw new InvalidOperationException($"Anchor invoice '{command.AnchorInvoiceNumber}' not found or is not a TransactionType-0 originating sale.");
        }

        if (AdvanceChainWalker.IsClosed(chain))
        {
            throw new InvalidOperationException("This chain is closed — the advance has been fully turned into a sale. Start a new chain.");
        }

        var anchor = chain[^1]; // Tail of chain — direct parent we're applying this AS against
        var totalRequested = command.Items.Sum(item => item.Total);
        var paymentAmount = command.Payments.Sum(payment => payment.Amount);
        // The tolerance absorbs rounding: items of 100.00 against payments of 99.995 differ by
        // 0.005 and pass, while 99.98 differs by 0.02 and is rejected.
        if (Math.Abs(totalRequested - paymentAmount) > 0.01m)
        {
            throw new InvalidOperationException("The advance item total must match the payment amount.");
        }

        // FirstAsync throws if no cashier has this Id; the name found is sent in the request and
        // stored on the invoice.
        var registeredCashier = await _dbContext.Cashiers.FirstAsync(entity => entity.Id == command.CashierId, cancellationToken);
        // Each item carries one label, wrapped here in a single-element list.
        var applyItems = command.Items.Select(item => new SdcLineItem(item.Gtin, item.Name, item.Quantity, new List<string> { item.Label }, item.UnitPrice, item.Total)).ToList();
        var applyPayments = command.Payments.Select(payment => new SdcPaymentItem(payment.Amount, payment.PaymentType.ToString())).ToList();

        // The referent document is the current tail's number, so the new advance becomes the
        // chain's next link. Buyer data also comes from the tail.
        var advanceRequest = new SdcInvoiceRequest(DateTime.Now, registeredCashier.Name, anchor.BuyerId, null,
            "Advance", "Sale", applyPayments, applyItems,
            anchor.InvoiceNumber);

        var sdcResponse = await _sdcClient.CreateInvoiceAsync(
            advanceRequest, "DRAFT1", cancellationToken);

        // Number, counter, amount and signature come from the device response rather than the
        // command, while CustomerId is taken from the chain's origin, chain[0].
        var advanceInvoice = new FiscalInvoice
        {
            RequestId = Guid.NewGuid(),
            InvoiceNumber = sdcResponse.InvoiceNumber,
            InvoiceCounter = sdcResponse.InvoiceCounter,
            InvoiceType = InvoiceType.SalesAdvance,
            TransactionType = TransactionType.Sale,
            TotalAmount = sdcResponse.TotalAmount,
            SdcDateTime = sdcResponse.SdcDateTime,
            VerificationUrl = sdcResponse.VerificationUrl,
            VerificationQRCode = sdcResponse.VerificationQRCode,
            Journal = sdcResponse.Journal,
            BuyerId = anchor.BuyerId,
            CustomerId = chain[0].CustomerId,
            CashierId = command.CashierId,
            CashierName = registeredCashier.Name,
            SignedBy = sdcResponse.SignedBy,
            Signature = sdcResponse.Signature,
            PaymentSummary = string.Join(",", command.Payments.Select(payment => $"{payment.PaymentType}:{payment.Amount}")),
            ReferentDocumentNumber = anchor.InvoiceNumber,
            Status = InvoiceStatus.Pending,
            CreatedAt = DateTime.UtcNow
        };

        _dbContext.FiscalInvoices.Add(advanceInvoice);
        // Saving comes first because the sync push and the audit entry both use advanceInvoice.Id.
        await _dbContext.SaveChangesAsync(cancellationToken);

        if (_invoiceSyncService != null)
        {
            // The push is fire-and-forget with CancellationToken.None, so cancelling the request
            // does not stop it. Any exception is swallowed, so the response never waits on or
            // fails because of sync.
            _ = Task.Run(async () =>
            {
                try { await _invoiceSyncService.PushInvoiceAsync(advanceInvoice.Id, CancellationToken.None); }
                catch { }
            });
        }

        // Runs only after the invoice is saved and records both the anchor and the new invoice
        // numbers.
        await _auditLogger.LogAsync(command.CashierId, "FiscalInvoice", "AS_CREATED", advanceInvoice.Id.ToString(),
            null, new { AnchorInvoiceNumber = command.AnchorInvoiceNumber, AdvanceInvoiceNumber = advanceInvoice.InvoiceNumber, advanceInvoice.TotalAmount });

        return new AddAdvanceSaleResponse(
            advanceInvoice.Id, advanceInvoice.InvoiceNumber, advanceInvoice.Journal,
            advanceInvoice.VerificationQRCode, advanceInvoice.VerificationUrl, advanceInvoice.TotalAmount);
    }
}

/// <summary>
/// NotEmpty rejects null or empty lists, and CashierId must be positive. Matching totals are
/// checked by the handler.
/// </summary>
public class AddAdvanceSaleValidator : AbstractValidator<AddAdvanceSaleCommand>
{
    public AddAdvanceSaleValidator()
    {
        RuleFor(command => command.AnchorInvoiceNumber).NotEmpty();
        RuleFor(command => command.CashierId).GreaterThan(0);
        RuleFor(command => command.Items).NotEmpty();
        RuleFor(command => command.Payments).NotEmpty();
    }
}
