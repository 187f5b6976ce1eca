/*
 * Issues a proforma invoice for an open order. The handler loads the order with its items and the
 * cashier, then builds one fiscal line per item and sends the request to the SDC client. It stores
 * the returned invoice data as a FiscalInvoice tied to the order, composes a footer using the
 * order's proforma sequence number, writes an audit entry and returns the SDC fields. The
 * validator rejects zero or negative order and cashier ids.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Proforma.Commands;

public class IssueProformaHandler : IRequestHandler<IssueProformaCommand, IssueProformaResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISdcClient _sdcClient;
    private readonly IProformaFooterComposer _footerComposer;
    private readonly IAuditLogger _auditLogger;

    public IssueProformaHandler(
        IJalteTiaDbContext dbContext,
        ISdcClient sdcClient,
        IProformaFooterComposer footerComposer,
        IAuditLogger auditLogger)
    {
        _dbContext = dbContext;
        _sdcClient = sdcClient;
        _footerComposer = footerComposer;
        _auditLogger = auditLogger;
    }

    public async Task<IssueProformaResponse> Handle(IssueProformaCommand command, CancellationToken cancellationToken)
    {
        // FirstAsync throws if no order matches, so a missing order fails before the status and
        // item checks.
        var order = await _dbContext.Orders.Include(o => o.Items).FirstAsync(o => o.Id == command.OrderId, cancellationToken);
        if (order.Status != OrderStatus.Open)
            throw new InvalidOperationException("Order is not open");
        if (order.Items.Count == 0)
            throw new InvalidOperationException("Order has no items");

        var cashier = await _dbContext.Cashiers.FirstAsync(c => c.Id == command.CashierId, cancellationToken);
        var lineItems = new List<SdcLineItem>();
        foreach (var item in order.Items)
        {
            // Tax labels are stored as one comma-separated string and split into a list. For
            // example, "A, B," becomes ["A","B"]. A line's total is its unit price times its
            // quantity, so 3 at 2.50 gives 7.50.
            lineItems.Add(new SdcLineItem(null, item.ProductName, item.Quantity,
                item.TaxLabel.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList(),
                item.UnitPrice, item.UnitPrice * item.Quantity));
        }
        // The whole sum is sent as a single cash payment, which therefore always matches the line
        // totals.
        var totalAmount = lineItems.Sum(l => l.TotalAmount);

        var sdcRequest = new SdcInvoiceRequest(
            DateTime.Now,
            cashier.Name,
            null,
            null,
            "Proforma",
            "Sale",
            [new SdcPaymentItem(totalAmount, "Cash")],
            lineItems,
            null,
            null
        );

        var sdcResult = await _sdcClient.CreateInvoiceAsync(sdcRequest, "REQUEST_KEY_PLACEHOLDER", cancellationToken);

        // The count runs before the new invoice is added, so the sequence includes this one. For
        // example, two earlier matches give 3.
        var proformaSequence = await _dbContext.FiscalInvoices.CountAsync(
            fi => fi.OrderId == command.OrderId && (int)fi.InvoiceType == 1, cancellationToken) + 1;
        var fiscalInvoice = new JalteTia.Domain.Entities.FiscalInvoice
        {
            RequestId = Guid.NewGuid(),
            InvoiceNumber = sdcResult.InvoiceNumber,
            InvoiceCounter = sdcResult.InvoiceCounter,
            InvoiceType = InvoiceType.Proforma,
            TransactionType = TransactionType.Sale,
            TotalAmount = sdcResult.TotalAmount,
            SdcDateTime = sdcResult.SdcDateTime,
            VerificationUrl = sdcResult.VerificationUrl,
            VerificationQRCode = sdcResult.VerificationQRCode,
            Journal = sdcResult.Journal,
            BuyerId = null,
            CustomerId = null,
            CashierId = command.CashierId,
            CashierName = cashier.Name,
            SignedBy = sdcResult.SignedBy,
            Signature = sdcResult.Signature,
            Status = InvoiceStatus.Created,
            PaymentSummary = string.Empty,
            SaleId = null,
            OrderId = command.OrderId,
            CreatedAt = DateTime.UtcNow
        };

        _dbContext.FiscalInvoices.Add(fiscalInvoice);
        await _dbContext.SaveChangesAsync(cancellationToken);

        // The footer is composed only after the invoice is saved, so a failure here leaves the
        // stored invoice in place.
        var footer = await _footerComposer.ComposeFooterAsync(command.OrderId, proformaSequence, cancellationToken);

        // fiscalInvoice.Id is read only after SaveChangesAsync has run.
        await _auditLogger.LogAsync(command.CashierId, "issue_proforma", "Order", fiscalInvoice.Id.ToString(),
            null, new { command.OrderId, fiscalInvoice.TotalAmount, ProformaSequence = proformaSequence }, null);

        return new IssueProformaResponse(fiscalInvoice.Id, sdcResult.InvoiceNumber, sdcResult.Journal,
            sdcResult.VerificationQRCode, sdcResult.VerificationUrl, footer, sdcResult.TotalAmount);
    }
}

public class IssueProformaValidator : AbstractValidator<IssueProformaCommand>
{
    public IssueProformaValidator()
    {
        // Both ids must be at least 1.
        RuleFor(x => x.OrderId).GreaterThan(0);
        RuleFor(x => x.CashierId).GreaterThan(0);
    }
}
