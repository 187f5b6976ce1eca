/*
 * Defines a MediatR request that asks for a receipt for one invoice in a chosen output type,
 * answered with a PrintReceiptResponse.
 */
using MediatR;
using JalteTia.Application.Sales.Queries;
using JalteTia.Application.Receipts.Services;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Receipts.Commands;

/// <summary>
/// EmailAddress may be left out and is then null.
/// </summary>
public record PrintReceiptCommand(
    int InvoiceId,
    ReceiptOutputType OutputType,
    string? EmailAddress = null
) : IRequest<PrintReceiptResponse>;
