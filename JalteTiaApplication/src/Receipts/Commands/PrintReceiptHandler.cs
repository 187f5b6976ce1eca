/*
 * Takes a stored fiscal invoice and produces one kind of receipt output for it: a thermal print,
 * an invoice PDF, a slip PDF, or an email with both PDFs attached. It looks up the invoice by id
 * and, when the invoice points to a sale, loads that sale with its ordered items and payments. It
 * then dispatches on the requested output type. Two builders turn the invoice and sale into output
 * data: one reads company details from settings to build the full invoice model with lines, totals
 * and change, and the other reads the paper width setting to build the slip model. Every path
 * reports its outcome as a response with a success flag, optional PDF bytes and an optional
 * message.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models.Receipts;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Receipts.Commands;

/// <summary>
/// Holds only the injected services and keeps no receipt data between calls.
/// </summary>
public class PrintReceiptHandler : IRequestHandler<PrintReceiptCommand, PrintReceiptResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IReceiptPrinter _receiptPrinter;
    private readonly IPdfGenerator _pdfGenerator;
    private readonly IEmailService _emailService;
    private readonly ISettingsService _settingsService;

    public PrintReceiptHandler(
        IJalteTiaDbContext dbContext,
        IReceiptPrinter receiptPrinter,
        IPdfGenerator pdfGenerator,
        IEmailService emailService,
        ISettingsService settingsService,
        IFormattingService formattingService)
    {
        _dbContext = dbContext;
        _receiptPrinter = receiptPrinter;
        _pdfGenerator = pdfGenerator;
        _emailService = emailService;
        _settingsService = settingsService;
    }

    /// <summary>
    /// A missing invoice gives a failure response, not an exception. When the invoice has no sale
    /// id, the sale stays null and both builders fall back to invoice-level values.
    /// </summary>
    public async Task<PrintReceiptResponse> Handle(PrintReceiptCommand command, CancellationToken cancellationToken)
    {
        var invoice = await _dbContext.FiscalInvoices
            .FirstOrDefaultAsync(i => i.Id == command.InvoiceId, cancellationToken);

        if (invoice == null)
        {
            return new PrintReceiptResponse(false, null, "Faktura nije pronađena");
        }

        // Load sale for enriched data
        var sale = invoice.SaleId.HasValue
            ? await _dbContext.Sales
                .Include(s => s.Items.OrderBy(i => i.SortOrder))
                .Include(s => s.Payments)
                .FirstOrDefaultAsync(s => s.Id == invoice.SaleId.Value, cancellationToken)
            : null;

        // An enum value outside the four handled cases gives a failure response instead of
        // throwing.
        switch (command.OutputType)
        {
            case ReceiptOutputType.Thermal:
                return await PrintThermalAsync(invoice, sale);
            case ReceiptOutputType.InvoicePdf:
                return await GenerateInvoicePdfAsync(invoice, sale);
            case ReceiptOutputType.SlipPdf:
                return await GenerateSlipPdfAsync(invoice, sale);
            case ReceiptOutputType.Email:
                return await SendEmailAsync(invoice, sale, command.EmailAddress);
            default:
                return new PrintReceiptResponse(false, null, "Nepoznat tip izlaza");
        }
    }

    private async Task<PrintReceiptResponse> PrintThermalAsync(FiscalInvoice invoice, Sale? sale)
    {
        // Availability is checked before any settings are read, so an unavailable printer returns
        // without building receipt data.
        if (!_receiptPrinter.IsAvailable)
        {
            return new PrintReceiptResponse(false, null, "Printer nije dostupan");
        }

        var receiptData = await CreateThermalReceiptDataAsync(invoice, sale);
        var success = await _receiptPrinter.PrintThermalAsync(receiptData);
        // No PDF bytes are returned for thermal output. A false result from the printer becomes a
        // generic print-error message.
        return new PrintReceiptResponse(success, null, success ? null : "Greška pri štampanju");
    }

    private async Task<PrintReceiptResponse> GenerateInvoicePdfAsync(FiscalInvoice invoice, Sale? sale)
    {
        var invoiceData = await CreateInvoiceDataAsync(invoice, sale);
        var pdfBytes = await _pdfGenerator.GenerateInvoicePdfAsync(invoiceData);
        return new PrintReceiptResponse(true, pdfBytes, null);
    }

    private async Task<PrintReceiptResponse> GenerateSlipPdfAsync(FiscalInvoice invoice, Sale? sale)
    {
        // The slip PDF reuses the thermal model, so its width follows the same paper-width setting
        // as the printer.
        var receiptData = await CreateThermalReceiptDataAsync(invoice, sale);
        var pdfBytes = await _pdfGenerator.GenerateSlipPdfAsync(receiptData);
        return new PrintReceiptResponse(true, pdfBytes, null);
    }

    private async Task<PrintReceiptResponse> SendEmailAsync(FiscalInvoice invoice, Sale? sale, string? emailAddress)
    {
        // A null, empty or whitespace-only address fails before any PDF is generated.
        if (string.IsNullOrWhiteSpace(emailAddress))
        {
            return new PrintReceiptResponse(false, null, "Email adresa je obavezna");
        }

        // Both PDFs are built before sending. Only exceptions from the send call are caught below,
        // so failures in data building or PDF generation propagate to the caller.
        var invoiceData = await CreateInvoiceDataAsync(invoice, sale);
        var pdfBytes = await _pdfGenerator.GenerateInvoicePdfAsync(invoiceData);

        var receiptData = await CreateThermalReceiptDataAsync(invoice, sale);
        var slipPdfBytes = await _pdfGenerator.GenerateSlipPdfAsync(receiptData);

        try
        {
            // When the invoice has no number, the literal "Receipt" is passed as the fourth
            // argument.
            await _emailService.SendReceiptAsync(
                emailAddress,
                pdfBytes,
                slipPdfBytes,
                invoice.InvoiceNumber ?? "Receipt");
            return new PrintReceiptResponse(true, null, null);
        }
        catch (Exception ex)
        {
            // The exception text is appended to the message returned to the caller.
            return new PrintReceiptResponse(false, null, $"Greška pri slanju emaila: {ex.Message}");
        }
    }

    private async Task<PdfInvoiceData> CreateInvoiceDataAsync(FiscalInvoice invoice, Sale? sale)
    {
        // Each lookup defaults to an empty string and is also null-coalesced, so the company
        // fields passed on are never null.
        var companyName = await _settingsService.GetAsync("CompanyInfo.Name", string.Empty) ?? string.Empty;
        var companyAddress = await _settingsService.GetAsync("CompanyInfo.Address", string.Empty) ?? string.Empty;
        var companyTaxId = await _settingsService.GetAsync("CompanyInfo.TaxId", string.Empty) ?? string.Empty;

        // Items keep the SortOrder ordering from the Include in Handle. With no sale, both lists
        // are empty rather than null.
        var items = sale?.Items
            .Select(i => new PdfLineItem(
                Name: i.ProductName,
                Barcode: i.Barcode,
                TaxLabel: i.TaxLabel,
                UnitPrice: i.UnitPrice,
                Quantity: i.Quantity,
                DiscountAmount: GetDiscountAmount(i),
                LineTotal: i.LineTotal
            ))
            .ToList() ?? new List<PdfLineItem>();

        var payments = sale?.Payments
            .Select(p => new PdfPaymentItem(
                PaymentType: p.PaymentType.ToString(),
                Amount: p.Amount
            ))
            .ToList() ?? new List<PdfPaymentItem>();

        // The date prefers the SDC time over the creation time. Without a sale, subtotal and total
        // both use the invoice's TotalAmount and the discount total is 0.
        return new PdfInvoiceData(
            CompanyName: companyName,
            CompanyAddress: companyAddress,
            CompanyTin: companyTaxId,
            InvoiceNumber: invoice.InvoiceNumber ?? string.Empty,
            InvoiceCounter: invoice.InvoiceCounter ?? string.Empty,
            InvoiceDate: invoice.SdcDateTime ?? invoice.CreatedAt,
            CashierName: invoice.CashierName,
            BuyerId: invoice.BuyerId,
            Items: items,
            Subtotal: sale?.Subtotal ?? invoice.TotalAmount,
            DiscountTotal: sale?.DiscountTotal ?? 0,
            Total: sale?.Total ?? invoice.TotalAmount,
            Payments: payments,
            ChangeAmount: CalculateChangeAmount(sale),
            Journal: invoice.Journal,
            QRCodeBase64: invoice.VerificationQRCode,
            VerificationUrl: invoice.VerificationUrl);
    }

    private async Task<ThermalReceiptData> CreateThermalReceiptDataAsync(FiscalInvoice invoice, Sale? sale)
    {
        var paperSizeStr = await _settingsService.GetAsync("Printer.PaperWidth", "80") ?? "80";
        // Any setting other than exactly "58" falls back to the 80 mm width.
        var paperWidth = paperSizeStr == "58" ? 58 : 80;

        // Thermal data carries only the journal, QR, payment summary and width; change and
        // discount summary are left empty here.
        return new ThermalReceiptData(
            Journal: invoice.Journal ?? string.Empty,
            QRCodeBase64: invoice.VerificationQRCode,
            ChangeAmount: null,
            DiscountSummary: null,
            PaymentSummary: invoice.PaymentSummary ?? string.Empty,
            PaperWidthMm: paperWidth);
    }

    /// <summary>
    /// Change is paid total minus sale total, but only when at least one payment is cash, and it is
    /// clamped at zero. Example: total 950 with cash 500 and card 500 gives 1000 paid and change
    /// 50; card-only payments give 0.
    /// </summary>
    private static decimal CalculateChangeAmount(Sale? sale)
    {
        if (sale is null)
            return decimal.Zero;

        var paidTotal = sale.Payments.Sum(p => p.Amount);
        var hasMoneyPayment = sale.Payments.Any(p => p.PaymentType == PaymentType.Cash);
        return hasMoneyPayment ? Math.Max(decimal.Zero, paidTotal - sale.Total) : decimal.Zero;
    }

    /// <summary>
    /// If the discount type or value is missing, the result is 0. A fixed discount is capped at the
    /// line base. Any other type is treated as a percentage and rounded to 2 places with the
    /// default banker's rounding. Example: 12.50 × 3 = 37.50, so 10% gives 3.75, and a fixed 50 is
    /// capped at 37.50.
    /// </summary>
    private static decimal GetDiscountAmount(SaleItem item)
    {
        if (!item.DiscountType.HasValue || !item.DiscountValue.HasValue)
            return decimal.Zero;

        var baseAmount = item.UnitPrice * item.Quantity;
        return item.DiscountType.Value == DiscountType.FixedAmount
            ? Math.Min(item.DiscountValue.Value, baseAmount)
            : Math.Round(baseAmount * item.DiscountValue.Value / 100, 2);
    }
}
