namespace JalteTia.Application.Receipts.Commands;

/// <summary>
/// PdfBytes is set only for the PDF outputs; ErrorMessage is set on failure.
/// </summary>
public record PrintReceiptResponse(bool Success, byte[]? PdfBytes, string? ErrorMessage);
