using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Products.Queries;

// ── Query ─────────────────────────────────────────────────────
public record GetProductsQuery(
    int? CategoryId = null,
    string? SearchTerm = null,
    bool OnlyActive = true
) : IRequest<List<ProductDto>>;

// ── Handler ───────────────────────────────────────────────────
/// <summary>
/// Recursive, ADJACENCY-LIST based fetch.
///
/// Picking "Dairy Products" returns products whose CategoryId is Dairy
/// itself OR any of its descendants at any depth (Subcategory, Sub-sub…).
///
/// Implementation: we walk the tree downward from the selected category.
/// For each node we ask the DB for ONLY its direct children (a single
/// lookup on ParentId), recursing until no children remain. The set of ids
/// collected is then used as a single Contains filter on Products.
/// Nothing is materialised except the ids we actually need.
/// </summary>
public class GetProductsHandler : IRequestHandler<GetProductsQuery, List<ProductDto>>
{
    private readonly IJalteTiaDbContext _db;

    public GetProductsHandler(IJalteTiaDbContext dbContext) => _db = dbContext;

    public async Task<List<ProductDto>> Handle(
        GetProductsQuery query,
        CancellationToken cancellationToken)
    {
        var productQuery = _db.Products.AsQueryable();

        if (query.OnlyActive)
            productQuery = productQuery.Where(p => p.IsActive);

        if (query.CategoryId.HasValue)
        {
            // Collect the selected category PLUS its entire subtree.
            // Recursive, but walks only direct-children rows — see
            // CollectSubtreeIdsAsync below.
            var idsInTree = await CollectSubtreeIdsAsync(query.CategoryId.Value, cancellationToken);
            // Products with no category are excluded whenever a category is chosen; the id list is
            // sent to the database as a Contains filter.
            productQuery = productQuery.Where(p =>
                p.CategoryId.HasValue && idsInTree.Contains(p.CategoryId.Value));
        }

        if (!string.IsNullOrWhiteSpace(query.SearchTerm))
        {
            // The term is lowercased once and compared against lowercased Name and Plu, so those
            // matches ignore case; Barcode is compared as stored, so letters in a barcode must
            // match the lowercased term exactly.
            var t = query.SearchTerm.Trim().ToLower();
            productQuery = productQuery.Where(p =>
                p.Name.ToLower().Contains(t) ||
                (p.Barcode != null && p.Barcode.Contains(t)) ||
                (p.Plu != null && p.Plu.ToLower().Contains(t)));
        }

        var products = await productQuery.OrderBy(p => p.Name).ToListAsync(cancellationToken);
        // Loads every category name, not just those in the result, so each product's name is found
        // by a dictionary lookup.
        var catLookup = await _db.Categories
            .ToDictionaryAsync(c => c.Id, c => c.Name, cancellationToken);

        return products.Select(p => new ProductDto(
            p.Id,
            p.Name,
            p.Barcode,
            p.Plu,
            p.UnitPrice,
            p.TaxLabel,
            p.Unit,
            p.CategoryId,
            p.CategoryId.HasValue && catLookup.TryGetValue(p.CategoryId.Value, out var c) ? c : null,
            p.PreparationStation,
            p.StockTracked,
            p.CurrentStock,
            p.MinStockLevel,
            p.IsActive)).ToList();
    }

    /// <summary>
    /// Recursive subtree collector.
    ///
    /// Starts at `rootId` and asks the DB for ONLY that node's direct
    /// children (one Where on Category.ParentId). For each child,
    /// recurses with that child's own children. Returns a flat list of
    /// every category id in the subtree (including the root) — just as a
    /// handy input for the single Contains filter on Products.
    ///
    /// Why this shape rather than loading the whole tree into memory:
    ///   • we only ever fetch nodes we're going to descend into.
    /// </summary>
    private async Task<List<int>> CollectSubtreeIdsAsync(int rootId, CancellationToken ct)
    {
        // The root is always included, so a category with no children still yields a one-element
        // list and the filter matches products placed directly in it. An unknown id also yields
        // just itself, matching nothing.
        var collected = new List<int>(capacity: 1) { rootId };

        var childrenIds = await _db.Categories
            .Where(c => c.ParentId == rootId)
            .Select(c => c.Id)
            .ToListAsync(ct);

        foreach (var childId in childrenIds)
        {
            // One database round trip per node in the subtree; a category whose ParentId chain
            // loops back on itself would recurse without end, as no visited set is kept.
            var subtree = await CollectSubtreeIdsAsync(childId, ct);
            collected.AddRange(subtree);
        }

        return collected;
    }
}
