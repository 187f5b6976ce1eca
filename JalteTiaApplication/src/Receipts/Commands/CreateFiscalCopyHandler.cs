/*
 * Issues a fiscal copy of an existing invoice. It finds the original by invoice number and
 * rebuilds its line items and payments from the linked sale when there is one. It then sends a
 * COPY request to the SDC client, stores the returned invoice as a new record and starts a
 * background push to the server. A missing original, an unreachable SDC or an SDC validation
 * rejection comes back as a response with Success false rather than as an exception.
 */
using JalteTia.Application.Common.Exceptions;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Sync;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Receipts.Commands;

public class CreateFiscalCopyHandler : IRequestHandler<CreateFiscalCopyCommand, CreateFiscalCopyResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISdcClient _sdcClient;
    private readonly IInvoiceSyncService _invoiceSyncService;

    public CreateFiscalCopyHandler(
        IJalteTiaDbContext dbContext,
        ISdcClient sdcClient,
        IInvoiceSyncService invoiceSyncService)
    {
        _dbContext = dbContext;
        _sdcClient = sdcClient;
        _invoiceSyncService = invoiceSyncService;
    }

    public async Task<CreateFiscalCopyResponse> Handle(CreateFiscalCopyCommand command, CancellationToken cancellationToken)
    {
        // 1. Fetch original invoice
        var originalInvoice = await _dbContext.FiscalInvoices
            .FirstOrDefaultAsync(fi => fi.InvoiceNumber == command.OriginalInvoiceNumber, cancellationToken);

        // When no invoice matches the number, nothing is sent to the SDC, and the response carries
        // a zero id and a zero total.
        if (originalInvoice == null)
        {
            return new CreateFiscalCopyResponse(
                Success: false,
                InvoiceNumber: null,
                JournalRtf: null,
                ErrorMessage: "Original invoice not found",
                FiscalInvoiceId: 0,
                QrCodeBase64: null,
                TotalAmount: 0m);
        }

        // 2. Build line items and payments from Sale (or fallback to invoice total)
        var lineItems = new List<SdcLineItem>();
        // This default of a single Cash payment for the original total stays in use when the
        // invoice has no SaleId or the sale cannot be loaded.
        var payments = new List<SdcPaymentItem> { new SdcPaymentItem(originalInvoice.TotalAmount, "Cash") };

        if (originalInvoice.SaleId.HasValue)
        {
            var sale = await _dbContext.Sales
                .Include(s => s.Items.OrderBy(i => i.SortOrder))
                .Include(s => s.Payments)
                .FirstOrDefaultAsync(s => s.Id == originalInvoice.SaleId.Value, cancellationToken);

            if (sale != null)
            {
                // Items arrive ordered by SortOrder through the filtered Include. Each becomes one
                // SDC line with its single tax label and a null GTIN.
                lineItems = sale.Items.Select(i => new SdcLineItem(
                    Gtin: null,
                    Name: i.ProductName,
                    Quantity: i.Quantity,
                    Labels: new List<string> { i.TaxLabel },
                    UnitPrice: i.UnitPrice,
                    TotalAmount: i.LineTotal)).ToList();

                // Each sale payment is sent with its own amount and type, as on the original.
                payments = sale.Payments.Select(p => new SdcPaymentItem(p.Amount, p.PaymentType.ToString())).ToList();

                // A sale without payments falls back to the same single Cash payment, so the
                // request is never built with an empty payment list.
                if (payments.Count == 0)
                {
                    payments = new List<SdcPaymentItem> { new SdcPaymentItem(originalInvoice.TotalAmount, "Cash") };
                }
            }
        }

        // Without a sale, or with a sale that has no items, the copy carries one summary line. For
        // a total of 250 this is 1 × 250 = 250 under label "A".
        if (lineItems.Count == 0)
        {
            var fallbackLabel = "A";
            lineItems = new List<SdcLineItem>
            {
                new SdcLineItem(
                    Gtin: null,
                    Name: "Total Sale",
                    Quantity: 1m,
                    Labels: new List<string> { fallbackLabel },
                    UnitPrice: originalInvoice.TotalAmount,
                    TotalAmount: originalInvoice.TotalAmount)
            };
        }

        // 3. Build SDC copy request
        var request = new SdcInvoiceRequest(
            DateAndTimeOfIssue: DateTime.Now,
            Cashier: command.CashierName,
            BuyerId: originalInvoice.BuyerId,
            BuyerCostCenterId: null,
            InvoiceType: "COPY",
            TransactionType: "SALE",
            Payment: payments,
            Items: lineItems,
            ReferentDocumentNumber: command.OriginalInvoiceNumber);

        // 4. Call SDC
        try
        {
            // Only SdcUnreachableException and SdcValidationException are turned into failure
            // responses below. Any other exception from this call, or from saving, propagates to
            // the caller.
            var response = await _sdcClient.CreateInvoiceAsync(request, "copies", cancellationToken);

            // 5. Persist copy invoice
            var copyInvoice = new Domain.Entities.FiscalInvoice
            {
                RequestId = Guid.NewGuid(),
                InvoiceNumber = response.InvoiceNumber,
                InvoiceCounter = response.InvoiceCounter,
                InvoiceType = Domain.Enums.InvoiceType.Copy,
                TransactionType = Domain.Enums.TransactionType.Sale,
                TotalAmount = response.TotalAmount,
                SdcDateTime = response.SdcDateTime,
                VerificationUrl = response.VerificationUrl,
                VerificationQRCode = response.VerificationQRCode,
                Journal = response.Journal,
                CashierName = command.CashierName,
                CashierId = command.CashierId,
                SignedBy = response.SignedBy,
                Signature = response.Signature,
                Status = Domain.Enums.InvoiceStatus.Submitted,
                ReferentDocumentNumber = command.OriginalInvoiceNumber,
                SaleId = originalInvoice.SaleId,
                CreatedAt = DateTime.UtcNow
            };

            // The copy gets a fresh RequestId and keeps the original's SaleId. Its amounts,
            // counter and signature come from the SDC response, not from the original invoice.
            _dbContext.FiscalInvoices.Add(copyInvoice);
            // Saving happens before the push and the response are built, so copyInvoice.Id holds
            // the stored key that both of them use.
            await _dbContext.SaveChangesAsync(cancellationToken);

            // Async sync to server (non-blocking)
            _ = Task.Run(async () =>
            {
                // The push uses CancellationToken.None, so cancelling the request does not stop
                // it. Its exceptions are caught here, so a failed sync never changes the already
                // returned success result.
                try { await _invoiceSyncService.PushInvoiceAsync(copyInvoice.Id, CancellationToken.None); }
                catch { }
            });

            return new CreateFiscalCopyResponse(
                Success: true,
                InvoiceNumber: response.InvoiceNumber,
                JournalRtf: response.Journal,
                ErrorMessage: null,
                FiscalInvoiceId: copyInvoice.Id,
                QrCodeBase64: response.VerificationQRCode,
                TotalAmount: response.TotalAmount);
        }
        catch (SdcUnreachableException)
        {
            // This case means the SDC could not be reached. No copy record is stored, so the
            // caller can retry the same command.
            return new CreateFiscalCopyResponse(
                Success: false,
                InvoiceNumber: null,
                JournalRtf: null,
                ErrorMessage: "SDC is unreachable. Please check the device connection.",
                FiscalInvoiceId: 0,
                QrCodeBase64: null,
                TotalAmount: 0m);
        }
        catch (SdcValidationException ex)
        {
            // The SDC's own message is appended so the operator can see why the copy was refused.
            // No record is stored in this case either.
            return new CreateFiscalCopyResponse(
                Success: false,
                InvoiceNumber: null,
                JournalRtf: null,
                ErrorMessage: $"SDC rejected the request: {ex.Message}",
                FiscalInvoiceId: 0,
                QrCodeBase64: null,
                TotalAmount: 0m);
        }
    }
}
