using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Domain.Entities;

namespace JalteTia.Application.Inventory.Queries;

public class GetStockOverviewHandler : IRequestHandler<GetStockOverviewQuery, List<StockOverviewDto>>
{
    private readonly JalteTia.Application.Common.Interfaces.IJalteTiaDbContext _dbContext;

    public GetStockOverviewHandler(JalteTia.Application.Common.Interfaces.IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<StockOverviewDto>> Handle(GetStockOverviewQuery query, CancellationToken cancellationToken)
    {
        // Inactive and untracked products are excluded before any figures are computed.
        var products = await _dbContext.Products
            .Where(p => p.IsActive && p.StockTracked)
            .ToListAsync(cancellationToken);

        // Stock value is quantity times cost price, e.g. 5 units at 2.50 gives 12.50. Quantity
        // zero or below is OutOfStock even when the reorder level is also zero, and a quantity
        // equal to the reorder level (3 against 3) counts as Critical.
        var stockItems = products.Select(p => new StockOverviewDto(
            p.Id,
            p.Sku,
            p.Name,
            p.Category,
            p.StockQuantity,
            p.ReorderLevel,
            p.CostPrice,
            p.StockQuantity * p.CostPrice,
            p.StockQuantity <= 0 ? StockStatus.OutOfStock :
            p.StockQuantity <= p.ReorderLevel ? StockStatus.Critical : StockStatus.Good))
        .OrderByDescending(p => p.Status)
        .ThenBy(p => p.StockQuantity)
        .ThenBy(p => p.Name)
        .ToList();

        return stockItems;
    }
}
