/*
 * Returns promotions as DTOs, each condition carrying a display name for its target. All
 * promotions are read with their conditions, and inactive ones are dropped in memory unless
 * requested. Target ids are then gathered by condition type, and the category and product names
 * are each fetched in one query into id-to-name maps. Those maps are built before the DTO
 * projection, which passes them to ResolveTargetName for every condition.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Promotions.Queries;

public class GetAllPromotionsHandler : IRequestHandler<GetAllPromotionsQuery, List<PromotionDto>>
{
    private readonly IJalteTiaDbContext _context;

    public GetAllPromotionsHandler(IJalteTiaDbContext dbContext)
    {
        _context = dbContext;
    }

    public async Task<List<PromotionDto>> Handle(GetAllPromotionsQuery query, CancellationToken cancellationToken)
    {
        // Every promotion is loaded before filtering, so the IncludeInactive check does not shrink
        // the database read.
        var allPromotions = await _context.Promotions
            .Include(p => p.Conditions)
            .ToListAsync(cancellationToken);

        // Filter out inactive promotions if not requested
        if (!query.IncludeInactive)
        {
            allPromotions = allPromotions.Where(p => p.IsActive).ToList();
        }

        // Only ProductIds conditions with a target are collected here; a cart-total condition has none.
        var productIdList = allPromotions
            .SelectMany(p => p.Conditions)
            .Where(c => c.ConditionType == PromotionConditionType.ProductIds && c.TargetId.HasValue)
            .Select(c => c.TargetId!.Value)
            .Distinct()
            .ToList();

        // Category ids come only from ExcludedCategoryIds conditions; every other condition type
        // is looked up in the product map by ResolveTargetName.
        var categoryIdList = allPromotions
            .SelectMany(p => p.Conditions)
            .Where(c => c.ConditionType == PromotionConditionType.ExcludedCategoryIds)
            .Select(c => c.TargetId!.Value)
            .Distinct()
            .ToList();

        // Contains on a local list is translated into an IN filter, so an empty id list gives an
        // empty map and no names are found.
        Dictionary<int, string> categoryMap = (await _context.Categories
            .Where(c => categoryIdList.Contains(c.Id))
            .ToListAsync(cancellationToken))
            .ToDictionary(c => c.Id, c => c.Name);

        Dictionary<int, string> productMap = (await _context.Products
            .Where(p => productIdList.Contains(p.Id))
            .ToListAsync(cancellationToken))
            .ToDictionary(p => p.Id, p => p.Name);

        // IsActive sorts descending, so true comes before false; within each group later ValidFrom
        // comes first.
        var productNameList = allPromotions
            .OrderByDescending(p => p.IsActive).ThenByDescending(p => p.ValidFrom)
            .Select(p => new PromotionDto(
                p.Id,
                p.Name,
                p.Type,
                p.DiscountType,
                p.Value,
                p.ValidFrom,
                p.ValidTo,
                p.IsActive,
                p.Conditions.Select(c => new PromotionConditionDto(
                    c.Id,
                    c.ConditionType,
                    c.TargetId,
                    ResolveTargetName(c, categoryMap, productMap),
                    c.MinQuantity,
                    c.FreeQuantity,
                    c.MinCartTotal
                    )).ToList()
            ))
            .ToList();

        return productNameList;
    }

    /// <summary>
    /// Example: an ExcludedCategoryIds condition with TargetId 5 returns categoryMap[5], while a
    /// ProductIds condition with TargetId 5 returns productMap[5]. An id missing from the map gives
    /// null.
    /// </summary>
    private static string? ResolveTargetName(PromotionCondition c, Dictionary<int, string> categoryMap, Dictionary<int, string> productMap)
    {
        if (!c.TargetId.HasValue)
            return null;

        if (c.ConditionType == PromotionConditionType.ExcludedCategoryIds)
            return categoryMap.GetValueOrDefault(c.TargetId.Value);

        // Every type other than ExcludedCategoryIds ends here. Only ProductIds targets were put
        // into productMap, so targets of other types resolve to null.
        return productMap.GetValueOrDefault(c.TargetId.Value);
    }
}
