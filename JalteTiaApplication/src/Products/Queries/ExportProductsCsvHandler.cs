/*
 * Exports active products as CSV. Handle loads active products sorted by name and loads every
 * category into an Id-keyed dictionary. It then maps each product to a row through BuildRow, which
 * uses ResolveCategories to flatten the product's category into two names. Finally it passes the
 * rows to the writer and returns its output with the product count.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace JalteTia.Application.Products.Queries;

public class ExportProductsCsvHandler(
    IJalteTiaDbContext dbContext,
    ICsvProductWriter writer)
    : IRequestHandler<ExportProductsCsvQuery, ExportProductsCsvResponse>
{
    public async Task<ExportProductsCsvResponse> Handle(
        ExportProductsCsvQuery query,
        CancellationToken cancellationToken)
    {
        // The response count comes from this same list, so it always matches the number of rows
        // written.
        var products = await dbContext.Products
            .Where(p => p.IsActive)
            .OrderBy(p => p.Name)
            .ToListAsync(cancellationToken);

        // All categories are loaded, active or not, so each product's category and parent resolve
        // in memory without a query per row.
        var categoryIndex = await dbContext.Categories
            .ToDictionaryAsync(c => c.Id, c => c, cancellationToken);

        var rows = products.Select(p => BuildRow(p, categoryIndex)).ToList();
        return new ExportProductsCsvResponse(writer.Write(rows), products.Count);
    }

    private static CsvProductRow BuildRow(
        Product p,
        Dictionary<int, Category> categoryIndex)
    {
        var (l1, l2) = ResolveCategories(p.CategoryId, categoryIndex);

        // A missing barcode or PLU becomes an empty string, and the invariant-culture "F2" format
        // gives the price two decimals regardless of server locale, so 3.5 becomes "3.50".
        return new CsvProductRow(
            Name:      p.Name,
            Barcode:   p.Barcode ?? string.Empty,
            Plu:       p.Plu ?? string.Empty,
            Price:     p.UnitPrice.ToString("F2", CultureInfo.InvariantCulture),
            TaxLabel:  p.TaxLabel,
            Unit:      p.Unit,
            CategoryName: l1,
            Subcategory: l2);
    }

    /// <summary>
    /// Resolves a product's category chain into two levels for CSV export.
    /// Level 1 = top-level category name; Level 2 = subcategory name (empty if none).
    /// </summary>
    private static (string Level1, string Level2) ResolveCategories(
        int? categoryId,
        Dictionary<int, Category> index)
    {
        // A product with no category, or with an Id absent from the index, gets two empty columns.
        if (categoryId is null || !index.TryGetValue(categoryId.Value, out var cat))
            return (string.Empty, string.Empty);

        // Only the immediate parent is read, so a deeper chain exports just the parent and the
        // product's own category.
        if (cat.ParentId is null)
            return (cat.Name, string.Empty);

        // cat is a subcategory — resolve its parent as Level 1
        if (index.TryGetValue(cat.ParentId.Value, out var parent))
            return (parent.Name, cat.Name);

        // Orphaned subcategory — export it as Level 1
        return (cat.Name, string.Empty);
    }
}
