using JalteTia.Domain.Enums;

namespace JalteTia.Application.Fiscalization.Queries;

/// <summary>
/// Detalle completo de una factura para el modal de consulta.
/// </summary>
public record InvoiceDetailDto(
    int Id,
    string InvoiceNumber,
    InvoiceType InvoiceType,
    TransactionType TransactionType,
    decimal TotalAmount,
    string? BuyerId,
    string? CashierName,
    DateTime CreatedAt,
    InvoiceStatus Status,
    string? ReferentDocumentNumber,
    string? Journal,
    string? QRCodeBase64,
    string? VerificationUrl,
    string PaymentSummary,
    decimal Subtotal,
    decimal DiscountTotal,
    List<InvoiceItemDto> Items,
    List<InvoicePaymentDto> Payments);
