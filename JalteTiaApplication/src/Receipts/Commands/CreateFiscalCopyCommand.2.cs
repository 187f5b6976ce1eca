using MediatR;

namespace JalteTia.Application.Receipts.Commands;

/// <summary>
/// Request to create a fiscal copy receipt for the latest original invoice of a given type.
/// </summary>
/// <param name="DeviceId">Device ID</param>
/// <param name="InvoiceType">Invoice type to copy.</param>
public record CreateFiscalCopyCommand(
    int DeviceId,
    int InvoiceType = 0
) : IRequest<CreateFiscalCopyResponse>;

/// <summary>
/// Response for fiscal copy operation
/// </summary>
/// <param name="Success">Copy printed successfully</param>
/// <param name="CopyInvoiceNumber">Invoice number of the copy</param>
/// <param name="Journal">Journal text</param>
/// <param name="ErrorMessage">Error message if failed</param>
/// <param name="CopyInvoiceId">Identifier of the copy invoice</param>
/// <param name="QRCodeBase64">QR Code as Base64 PNG image</param>
/// <param name="TotalAmount">Total amount of the invoice</param>
public record CreateFiscalCopyResponse(
    bool Success,
    string? CopyInvoiceNumber = null,
    string? Journal = null,
    string? ErrorMessage = null,
    int CopyInvoiceId = 0,
    string? QRCodeBase64 = null,
    decimal TotalAmount = 0
);
