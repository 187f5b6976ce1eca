using JalteTia.Domain.Enums;

namespace JalteTia.Application.Common.Models;

/// <summary>
/// One line of the in-progress cart. ProductId is null for an open-price line. LineTotal is
/// UnitPrice × Quantity less the line discount (a fixed amount, capped at the line, or a
/// percentage rounded to cents); promotions are not in it.
/// </summary>
public class CartItem
{
    public int? ProductId { get; set; }
    public int? CategoryId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string? Barcode { get; set; }
    public string TaxLabel { get; set; } = string.Empty;
    public decimal UnitPrice { get; set; }
    public decimal Quantity { get; set; }
    public DiscountType? DiscountType { get; set; }
    public decimal? DiscountValue { get; set; }
    public bool StockTracked { get; set; }

    public decimal LineTotal
    {
        get
        {
            var baseAmount = UnitPrice * Quantity;
            if (!DiscountType.HasValue || !DiscountValue.HasValue)
                return baseAmount;
            return DiscountType.Value == Domain.Enums.DiscountType.FixedAmount
                ? baseAmount - Math.Min(DiscountValue.Value, baseAmount)
                : baseAmount - Math.Round(baseAmount * DiscountValue.Value / 100, 2);
        }
    }
}
