/*
 * Handles a MediatR reprint request by checking the printer, loading the fiscal invoice by Id and
 * sending its stored journal, verification QR code and payment summary to the thermal printer,
 * reporting any failure as a response with a message rather than an exception.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models.Receipts;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Receipts.Commands;

/// <summary>
/// InvoiceId is matched against the Id of FiscalInvoices; no other key is used.
/// </summary>
public record ReprintReceiptCommand(int InvoiceId) : IRequest<ReprintReceiptResponse>;

public record ReprintReceiptResponse(bool Success, string? ErrorMessage = null);

public class ReprintReceiptHandler : IRequestHandler<ReprintReceiptCommand, ReprintReceiptResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IReceiptPrinter _receiptPrinter;

    public ReprintReceiptHandler(IJalteTiaDbContext dbContext, IReceiptPrinter receiptPrinter)
    {
        _dbContext = dbContext;
        _receiptPrinter = receiptPrinter;
    }

    public async Task<ReprintReceiptResponse> Handle(ReprintReceiptCommand command, CancellationToken cancellationToken)
    {
        // Checked before the query, so an unavailable printer returns early without touching the
        // database.
        if (!_receiptPrinter.IsAvailable)
            return new ReprintReceiptResponse(false, "Receipt printer not connected");

        var invoice = await _dbContext.FiscalInvoices
            .FirstOrDefaultAsync(i => i.Id == command.InvoiceId, cancellationToken);

        if (invoice == null)
            return new ReprintReceiptResponse(false, "Invoice not found or not fiscalized");

        // A null or empty Journal counts as not fiscalized, since the journal text is what gets
        // printed.
        if (string.IsNullOrEmpty(invoice.Journal))
            return new ReprintReceiptResponse(false, "Invoice not fiscalized yet");

        // ChangeAmount and DiscountSummary are left null because a reprint has no new payment taking
        // place, and a missing PaymentSummary becomes an empty string.
        var receiptData = new ThermalReceiptData(
            Journal: invoice.Journal,
            QRCodeBase64: invoice.VerificationQRCode,
            ChangeAmount: null,
            DiscountSummary: null,
            PaymentSummary: invoice.PaymentSummary ?? string.Empty,
            PaperWidthMm: 80);

        var success = await _receiptPrinter.PrintThermalAsync(receiptData);
        // The print call's boolean becomes Success; ErrorMessage stays null only when printing
        // succeeded.
        return new ReprintReceiptResponse(success, success ? null : "Failed to print receipt");
    }
}
