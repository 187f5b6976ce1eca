/*
 * Declares the evaluation of a cart against the active promotions, returning the promotions that
 * applied.
 */
using JalteTia.Application.Common.Models;
using JalteTia.Domain.Entities;

namespace JalteTia.Application.Promotions;

public interface IPromotionEngine
{
    List<AppliedPromotion> Evaluate(CartState cart, IReadOnlyList<Promotion> activePromotions);
}
