/*
 * Returns active, stock-tracked products whose current stock is at or below their minimum level,
 * ordered from lowest stock up, as LowStockProductDto records.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;

namespace JalteTia.Application.Inventory.Queries;

public class GetLowStockProductsHandler : IRequestHandler<GetLowStockProductsQuery, List<LowStockProductDto>>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetLowStockProductsHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<LowStockProductDto>> Handle(GetLowStockProductsQuery query, CancellationToken cancellationToken)
    {
        // The database filters only on IsActive and StockTracked, and the stock comparison runs in
        // memory after ToListAsync, so every such product is loaded. A product with stock 5 and
        // minimum 5 is listed, since the test is <=.
        var products = await _dbContext.Products
            .Where(p => p.IsActive && p.StockTracked)
            .ToListAsync(cancellationToken);

        // A null minimum counts as zero, so a product without one is listed once its stock reaches 0.
        return products
            .Where(p => p.CurrentStock <= (p.MinStockLevel ?? 0))
            .OrderBy(p => p.CurrentStock)
            .Select(p => new LowStockProductDto(
                p.Id,
                p.Name,
                p.CurrentStock,
                p.MinStockLevel
            ))
            .ToList();
    }
}
