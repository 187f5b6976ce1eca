/*
 * Returns every category, ordered by SortOrder and then Name, as DTOs that each carry the number
 * of active products assigned directly to it.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Products.Queries;

public class GetCategoriesHandler(IJalteTiaDbContext dbContext)
    : IRequestHandler<GetCategoriesQuery, List<CategoryDto>>
{
    public async Task<List<CategoryDto>> Handle(
        GetCategoriesQuery request,
        CancellationToken cancellationToken)
    {
        var cats = await dbContext.Categories
            .OrderBy(c => c.SortOrder)
            .ThenBy(c => c.Name)
            .ToListAsync(cancellationToken);

        // Count only products that are actually assigned to a category
        var products = await dbContext.Products
            .Where(p => p.IsActive && p.CategoryId != null)
            .ToListAsync(cancellationToken);

        // Counts are taken in memory by scanning the loaded product list once per category, and a
        // subcategory's products are not added to its parent's count.
        return cats.Select(c => new CategoryDto(
            c.Id,
            c.Name,
            c.ParentId,
            c.SortOrder,
            c.IsActive,
            products.Count(p => p.CategoryId == c.Id))).ToList();
    }
}
