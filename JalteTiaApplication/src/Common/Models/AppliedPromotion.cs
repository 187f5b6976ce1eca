using JalteTia.Domain.Enums;

namespace JalteTia.Application.Common.Models;

/// <summary>
/// A discount a promotion gives the cart. AffectedItemIndex is the cart line it reduces, or null
/// for a discount on the whole cart.
/// </summary>
public record AppliedPromotion(
    int PromotionId,
    string PromotionName,
    PromotionType PromotionType,
    int? AffectedItemIndex,
    decimal DiscountAmount,
    bool IsFreeItem = false,
    bool CanDismissWithoutPin = false);
