using MediatR;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Fiscalization.Commands;

/// <summary>
/// Payment entry for a sale. Supports multiple payments per sale.
/// </summary>
public record PaymentEntry(
    PaymentType PaymentType,
    decimal Amount,
    string? Bank = null,
    string? Reference = null);

/// <summary>
/// Result of a fiscalization operation.
/// </summary>
public record FiscalizeSaleResponse(
    bool Success,
    int SaleId,
    string InvoiceNumber,
    string Journal,
    string QRCodeBase64,
    string VerificationUrl,
    decimal TotalAmount,
    decimal ChangeAmount,
    string? PaymentSummary,
    string? ErrorMessage = null);
