using JalteTia.Domain.Enums;

namespace JalteTia.Application.Fiscalization.Queries;

/// <summary>
/// One line of an invoice's sale, in sale order; ItemCode is the barcode.
/// </summary>
public record InvoiceItemDto(
    int SortOrder,
    string? ItemCode,
    string Name,
    decimal Quantity,
    decimal UnitPrice,
    string TaxLabel,
    DiscountType? DiscountType,
    decimal? DiscountValue,
    decimal LineTotal);

/// <summary>
/// One payment of an invoice's sale.
/// </summary>
public record InvoicePaymentDto(PaymentType PaymentType, decimal Amount, string? Reference);
