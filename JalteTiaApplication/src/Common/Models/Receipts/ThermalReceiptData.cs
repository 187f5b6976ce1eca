/*
 * Immutable receipt data: journal text, QR image as Base64, payment summary and optional change
 * and discount; PaperWidthMm defaults to 80, and the QR module pixel count defaults to null.
 */
namespace JalteTia.Application.Common.Models.Receipts;

public record ThermalReceiptData(
    string Journal,
    string QRCodeBase64,
    decimal? ChangeAmount,
    string? DiscountSummary,
    string PaymentSummary,
    int PaperWidthMm = 80,
    int? QrCodePrintedModulePixels = null);
