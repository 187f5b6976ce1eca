/*
 * Answers the active-promotions query by reading the promotions whose validity window contains the
 * current time, together with their conditions, and returning them as DTOs. Names for the
 * categories and products that conditions point at are resolved in bulk. Ids are gathered from all
 * conditions, each table is queried once, and the results become id-to-name lookups that
 * GetTargetName consults for each condition. The injected database context is the only shared
 * state.
 */
using MediatR;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;

namespace JalteTia.Application.Promotions.Queries;

public class GetActivePromotionsHandler(IJalteTiaDbContext dbContext)
    : IRequestHandler<GetActivePromotionsQuery, List<PromotionDto>>
{
    public async Task<List<PromotionDto>> Handle(
        GetActivePromotionsQuery query,
        CancellationToken cancellationToken)
    {
        // Uses local clock time. Both window bounds are inclusive, so a promotion whose ValidTo
        // equals this instant is still returned, provided IsActive is also set.
        var now = DateTime.Now;

        // Conditions are eagerly loaded because the mapping below reads them after this query has
        // already run.
        var promotions = await dbContext.Promotions
            .Include(p => p.Conditions)
            .Where(p => p.IsActive
                && p.ValidFrom <= now
                && p.ValidTo >= now)
            .ToListAsync(cancellationToken);

        // Target ids are gathered across all promotions so names load in two queries instead of
        // one per condition. A cart-total condition (ProductIds with no target) is left out.
        var allCategoryIds = promotions
            .SelectMany(p => p.Conditions)
            .Where(c => c.ConditionType == PromotionConditionType.CategoryIds)
            .Select(c => c.TargetId!.Value)
            .Distinct()
            .ToList();

        var allProductIds = promotions
            .SelectMany(p => p.Conditions)
            .Where(c => c.ConditionType is
                PromotionConditionType.ProductIds or
                PromotionConditionType.ExcludedProductIds && c.TargetId.HasValue)
            .Select(c => c.TargetId!.Value)
            .Distinct()
            .ToList();

        // Each id list becomes a single membership filter in the query, and an empty list simply
        // yields no rows.
        var categories = await dbContext.Categories
            .Where(c => allCategoryIds.Contains(c.Id))
            .ToListAsync(cancellationToken);

        var products = await dbContext.Products
            .Where(p => allProductIds.Contains(p.Id))
            .ToListAsync(cancellationToken);

        var categoryNames = categories.ToDictionary(
            c => c.Id, c => c.Name);

        var productNames = products.ToDictionary(
            p => p.Id, p => p.Name);

        // Each condition keeps its raw TargetId next to the resolved name, so a target missing
        // from the catalog shows an id with a null name.
        var result = promotions.Select(p => new PromotionDto(
            p.Id,
            p.Name,
            p.Type,
            p.DiscountType,
            p.Value,
            p.ValidFrom,
            p.ValidTo,
            p.IsActive,
            p.Conditions.Select(c =>
                    new PromotionConditionDto(
                        c.Id,
                        c.ConditionType,
                        c.TargetId,
                        GetTargetName(c, categoryNames, productNames),
                        c.MinQuantity,
                        c.FreeQuantity,
                        c.MinCartTotal))
                .ToList()
        )).ToList();

        return result;
    }

    /// <summary>
    /// Returns null when the condition has no target or the id was not loaded. Every type other
    /// than CategoryIds is looked up among product names.
    /// </summary>
    private static string? GetTargetName(
        PromotionCondition condition,
        Dictionary<int, string> categoryNames,
        Dictionary<int, string> productNames)
    {
        if (!condition.TargetId.HasValue)
        {
            return null;
        }

        // For example, a CategoryIds condition with TargetId 7 reads categoryNames[7], while an
        // ExcludedProductIds condition with TargetId 7 reads productNames[7].
        if (condition.ConditionType == PromotionConditionType.CategoryIds)
        {
            return categoryNames.GetValueOrDefault(condition.TargetId.Value);
        }

        return productNames.GetValueOrDefault(condition.TargetId.Value);
    }
}
