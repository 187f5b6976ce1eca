/*
 * Loads the active products whose stock-tracking flag differs from the requested value, updates
 * them in memory and saves them all in one SaveChangesAsync call.
 */
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace JalteTia.Application.Products.Commands;

/// <summary>
/// Turns stock tracking on or off for every active product; the response counts the products
/// changed.
/// </summary>
public record BulkSetStockTrackedCommand(bool StockTracked) : IRequest<BulkSetStockTrackedResponse>;
public record BulkSetStockTrackedResponse(int UpdatedCount);

public class BulkSetStockTrackedHandler : IRequestHandler<BulkSetStockTrackedCommand, BulkSetStockTrackedResponse>
{
    private readonly IJalteTiaDbContext _db;

    public BulkSetStockTrackedHandler(IJalteTiaDbContext dbContext)
    {
        _db = dbContext;
    }

    public async Task<BulkSetStockTrackedResponse> Handle(BulkSetStockTrackedCommand command, CancellationToken cancellationToken)
    {
        // Filtering on the current flag means UpdatedCount counts real changes: with 10 active
        // products of which 3 already match, 7 are loaded and 7 is returned. If none differ, the
        // list is empty and 0 is returned.
        var products = await _db.Products
            .Where(p => p.IsActive && p.StockTracked != command.StockTracked)
            .ToListAsync(cancellationToken);

        foreach (var product in products)
        {
            product.StockTracked = command.StockTracked;

            // Turning tracking off also clears MinStockLevel. Turning it on leaves MinStockLevel
            // as it was.
            if (!command.StockTracked)
            {
                product.MinStockLevel = null;
            }
        }

        await _db.SaveChangesAsync(cancellationToken);

        return new BulkSetStockTrackedResponse(products.Count);
    }
}
