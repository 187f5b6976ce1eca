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

        // Stock zero or below is Out even when the minimum is also zero, and stock equal to the
        // minimum (3 against 3) counts as Low; a missing minimum counts as zero.
        var stockItems = products.Select(p => new StockOverviewDto(
            p.Id,
            p.Name,
            p.Unit,
            p.CurrentStock,
            p.MinStockLevel,
            p.CurrentStock <= 0 ? StockStatus.Out :
            p.CurrentStock <= (p.MinStockLevel ?? 0) ? StockStatus.Low : StockStatus.Ok))
        .OrderByDescending(p => p.Status)
        .ThenBy(p => p.CurrentStock)
        .ThenBy(p => p.Name)
        .ToList();

        return stockItems;
    }
}
