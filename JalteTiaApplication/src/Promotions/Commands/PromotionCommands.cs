using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Promotions.Commands;

/// <summary>
/// One condition of a promotion as the editor sends it; the set replaces the stored conditions.
/// </summary>
public record PromotionConditionInput(
    PromotionConditionType ConditionType,
    int? TargetId,
    int? MinQuantity,
    int? FreeQuantity,
    decimal? MinCartTotal)
{
    /// <summary>
    /// What the promotion engine matches the condition against: the cart total when a minimum
    /// total is given, otherwise the category or product the condition type names.
    /// </summary>
    public PromotionTargetType TargetType => MinCartTotal.HasValue
        ? PromotionTargetType.CartTotal
        : ConditionType is PromotionConditionType.CategoryIds or PromotionConditionType.ExcludedCategoryIds
            ? PromotionTargetType.Category
            : PromotionTargetType.Product;

    /// <summary>
    /// The stored condition the create and update handlers add to the promotion.
    /// </summary>
    public PromotionCondition ToCondition() => new()
    {
        ConditionType = ConditionType,
        TargetType = TargetType,
        TargetId = TargetId,
        MinQuantity = MinQuantity,
        FreeQuantity = FreeQuantity,
        MinCartTotal = MinCartTotal
    };
}

/// <summary>
/// New promotion; DiscountType is the editor's text ("free" allows a zero value).
/// </summary>
public record CreatePromotionCommand(
    string Name,
    PromotionType Type,
    string DiscountType,
    decimal Value,
    DateTime ValidFrom,
    DateTime ValidTo,
    List<PromotionConditionInput> Conditions) : IRequest<int>;

public record UpdatePromotionCommand(
    int Id,
    string Name,
    PromotionType Type,
    DiscountType DiscountType,
    decimal Value,
    DateTime ValidFrom,
    DateTime ValidTo,
    List<PromotionConditionInput> Conditions) : IRequest<bool>;

public record DeactivatePromotionCommand(int Id) : IRequest<bool>;
