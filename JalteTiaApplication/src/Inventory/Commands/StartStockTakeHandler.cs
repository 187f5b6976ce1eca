/*
 * Builds the opening list for a stock take from every active, stock-tracked product, sorted by
 * name.
 */
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Inventory.Commands;

public class StartStockTakeHandler(IJalteTiaDbContext dbContext) : IRequestHandler<StartStockTakeCommand, List<StockTakeItem>>
{
    public async Task<List<StockTakeItem>> Handle(StartStockTakeCommand command, CancellationToken cancellationToken)
    {
        var products = await dbContext.Products
            .Where(p => p.StockTracked && p.IsActive)
            .ToListAsync(cancellationToken);
            
        // Sorting runs in memory after the query, and each int cast drops any fractional stock, so
        // 4.7 becomes 4.
        return products.OrderBy(p => p.Name).Select(p => new StockTakeItem(
            p.Id,
            p.Name,
            (int)p.CurrentStock,
            0,
            (int)p.CurrentStock
        )).ToList();
    }
}
