using JalteTia.Domain.Enums;

namespace JalteTia.Application.Common.Models;

/// <summary>
/// The in-progress cart. Subtotal is the sum of the line totals; CartDiscountAmount is the
/// cart-level discount (a fixed amount, capped at the subtotal, or a percentage rounded to cents);
/// Total is the subtotal less that discount and less the applied promotions, never below zero.
/// </summary>
public class CartState
{
    public int? SaleId { get; set; }
    public int CashierId { get; set; }
    public int? CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public string? BuyerId { get; set; }
    public List<CartItem> Items { get; set; } = new();
    public DiscountType? CartDiscountType { get; set; }
    public decimal? CartDiscountValue { get; set; }
    public List<AppliedPromotion> AppliedPromotions { get; set; } = new();
    public List<int> DismissedPromotionIds { get; set; } = new();

    public decimal Subtotal => Items.Sum(i => i.LineTotal);

    public decimal CartDiscountAmount
    {
        get
        {
            if (!CartDiscountType.HasValue || !CartDiscountValue.HasValue)
                return 0m;
            return CartDiscountType.Value == DiscountType.FixedAmount
                ? Math.Min(CartDiscountValue.Value, Subtotal)
                : Math.Round(Subtotal * CartDiscountValue.Value / 100, 2);
        }
    }

    public decimal Total =>
        Math.Max(0m, Subtotal - CartDiscountAmount - AppliedPromotions.Sum(p => p.DiscountAmount));
}
