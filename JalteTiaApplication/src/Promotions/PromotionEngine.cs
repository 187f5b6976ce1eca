/*
 * Turns a cart and a list of promotions into a list of discounts, each tied to a cart line index
 * or, for cart-wide discounts, to none. Evaluate skips promotions that are inactive or out of date
 * range, then sends each remaining one by type to a static helper that appends to one shared
 * result list. Each helper uses only the first condition of its target type and works from the
 * cart's own prices, so several promotions can stack on the same line.
 */
using JalteTia.Application.Common.Models;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Promotions;

public class PromotionEngine : IPromotionEngine
{
    public List<AppliedPromotion> Evaluate(CartState cart, IReadOnlyList<Promotion> activePromotions)
    {
        var applied = new List<AppliedPromotion>();
        var now = DateTime.Now;

        foreach (var promo in activePromotions)
        {
            // Both date bounds are inclusive, and they are checked against local time read once
            // before the loop, so every promotion is judged at the same instant.
            if (!promo.IsActive || now < promo.ValidFrom || now > promo.ValidTo)
                continue;

            // Promotion types without a case here produce no discount.
            switch (promo.Type)
            {
                case PromotionType.CategoryDiscount:
                    ApplyCategoryDiscount(cart, promo, applied);
                    break;
                case PromotionType.ProductDiscount:
                    ApplyProductDiscount(cart, promo, applied);
                    break;
                case PromotionType.NxM:
                    ApplyNxM(cart, promo, applied);
                    break;
                case PromotionType.ItemExclusion:
                    ApplyItemExclusion(cart, promo, applied);
                    break;
                case PromotionType.GlobalDiscount:
                    ApplyGlobalDiscount(cart, promo, applied);
                    break;
            }
        }

        return applied;
    }

    private static void ApplyCategoryDiscount(CartState cart, Promotion promo, List<AppliedPromotion> applied)
    {
        var condition = promo.Conditions.FirstOrDefault(c => c.TargetType == PromotionTargetType.Category);
        if (condition?.TargetId == null) return;

        for (int i = 0; i < cart.Items.Count; i++)
        {
            var item = cart.Items[i];
            if (item.CategoryId == condition.TargetId)
            {
                // Value is a percentage of the line total: price 12.50, quantity 3 and Value 20
                // give 37.50 × 20 / 100 = 7.50. Math.Round rounds halves to even by default.
                var discount = Math.Round(item.UnitPrice * item.Quantity * promo.Value / 100, 2);
                applied.Add(new AppliedPromotion(promo.Id, promo.Name, promo.Type, i, discount));
            }
        }
    }

    private static void ApplyProductDiscount(CartState cart, Promotion promo, List<AppliedPromotion> applied)
    {
        var condition = promo.Conditions.FirstOrDefault(c => c.TargetType == PromotionTargetType.Product);
        if (condition?.TargetId == null) return;

        for (int i = 0; i < cart.Items.Count; i++)
        {
            var item = cart.Items[i];
            if (item.ProductId == condition.TargetId)
            {
                var discount = Math.Round(item.UnitPrice * item.Quantity * promo.Value / 100, 2);
                applied.Add(new AppliedPromotion(promo.Id, promo.Name, promo.Type, i, discount));
            }
        }
    }

    private static void ApplyNxM(CartState cart, Promotion promo, List<AppliedPromotion> applied)
    {
        var condition = promo.Conditions.FirstOrDefault(c =>
            c.TargetType == PromotionTargetType.Product || c.TargetType == PromotionTargetType.Category);
        // The condition's target type decides whether lines are matched by category or by product.
        // Each repeating set is MinQuantity bought units followed by FreeQuantity free units.
        if (condition?.TargetId == null || condition.MinQuantity == null || condition.FreeQuantity == null) return;

        for (int i = 0; i < cart.Items.Count; i++)
        {
            var item = cart.Items[i];
            bool matches = condition.TargetType == PromotionTargetType.Category
                ? item.CategoryId == condition.TargetId
                : item.ProductId == condition.TargetId;

            if (!matches || item.Quantity < condition.MinQuantity.Value) continue;

            // Each full set gives FreeQuantity units free, and any leftover past MinQuantity adds
            // the excess. With Min 3, Free 2 and quantity 9, sets = 1, remainder = 4 and freeItems
            // = min(1, 2) = 1, so 3 units are free.
            int sets = (int)(item.Quantity / (condition.MinQuantity.Value + condition.FreeQuantity.Value));
            int remainder = (int)(item.Quantity % (condition.MinQuantity.Value + condition.FreeQuantity.Value));
            int freeItems = (remainder >= condition.MinQuantity.Value)
                ? Math.Min(remainder - condition.MinQuantity.Value, condition.FreeQuantity.Value)
                : 0;
            int totalFree = sets * condition.FreeQuantity.Value + freeItems;

            if (totalFree > 0)
            {
                // The discount is the full unit price of every free unit.
                var discount = Math.Round(item.UnitPrice * totalFree, 2);
                applied.Add(new AppliedPromotion(promo.Id, promo.Name, promo.Type, i, discount, true, true));
            }
        }
    }

    private static void ApplyItemExclusion(CartState cart, Promotion promo, List<AppliedPromotion> applied)
    {
        var condition = promo.Conditions.FirstOrDefault(c => c.TargetType == PromotionTargetType.Product);
        if (condition?.TargetId == null) return;

        for (int i = 0; i < cart.Items.Count; i++)
        {
            var item = cart.Items[i];
            // The discount lowers each matching unit to Value: price 30, Value 18 and quantity 2
            // give (30 − 18) × 2 = 24. Lines already at or below Value get no discount.
            if (item.ProductId == condition.TargetId && item.UnitPrice > promo.Value)
            {
                var discount = Math.Round((item.UnitPrice - promo.Value) * item.Quantity, 2);
                applied.Add(new AppliedPromotion(promo.Id, promo.Name, promo.Type, i, discount));
            }
        }
    }

    private static void ApplyGlobalDiscount(CartState cart, Promotion promo, List<AppliedPromotion> applied)
    {
        var condition = promo.Conditions.FirstOrDefault(c => c.TargetType == PromotionTargetType.CartTotal);
        if (condition?.MinCartTotal == null) return;

        // The threshold is inclusive, and the percentage applies to the whole subtotal: subtotal
        // 250, minimum 200 and Value 10 give 25.00, recorded with no line index.
        if (cart.Subtotal >= condition.MinCartTotal.Value)
        {
            var discount = Math.Round(cart.Subtotal * promo.Value / 100, 2);
            applied.Add(new AppliedPromotion(promo.Id, promo.Name, promo.Type, null, discount));
        }
    }
}
