using MediatR;
using JalteTia.Application.Common;
using JalteTia.Application.Receipts.Commands;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Receipts.Commands;

/// <summary>
/// MediatR routes this to exactly one handler, which returns a CreateFiscalCopyResponse for the
/// referenced invoice.
/// </summary>
public record CreateFiscalCopyCommand(string OriginalInvoiceNumber, int CashierId, string CashierName) : IRequest<CreateFiscalCopyResponse>;

/// <summary>
/// Response for fiscal copy operation
/// </summary>
/// <param name="Success">Copy printed successfully</param>
/// <param name="InvoiceNumber">Invoice number of the copy</param>
/// <param name="JournalRtf">Journal text</param>
/// <param name="ErrorMessage">Error message if failed</param>
/// <param name="FiscalInvoiceId">Identifier of the copy invoice</param>
/// <param name="QrCodeBase64">QR Code as Base64 PNG image</param>
/// <param name="TotalAmount">Total amount of the invoice</param>
public record CreateFiscalCopyResponse(
    bool Success,
    string? InvoiceNumber = null,
    string? JournalRtf = null,
    string? ErrorMessage = null,
    int FiscalInvoiceId = 0,
    string? QrCodeBase64 = null,
    decimal TotalAmount = 0
);
