/*
 * Fetches one product by its Id and maps it to a ProductDto, adding the category name from a
 * separate query when a category is assigned. Returns null when no row has that Id.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Application.Products.Queries;

public record GetProductByIdQuery(int Id) : IRequest<ProductDto?>;

public class GetProductByIdHandler : IRequestHandler<GetProductByIdQuery, ProductDto?>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetProductByIdHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<ProductDto?> Handle(GetProductByIdQuery query, CancellationToken cancellationToken)
    {
        // Unlike the barcode lookup, this has no IsActive filter, so inactive products are still
        // returned, with IsActive false in the DTO.
        var product = await _dbContext.Products
            .FirstOrDefaultAsync(p => p.Id == query.Id, cancellationToken);

        if (product == null) return null;

        // A null CategoryId skips the second query, and a CategoryId with no matching category row
        // also leaves the name null.
        var categoryName = product.CategoryId.HasValue 
            ? await _dbContext.Categories.Where(c => c.Id == product.CategoryId).Select(c => c.Name).FirstOrDefaultAsync(cancellationToken)
            : null;

        return new ProductDto(
            product.Id,
            product.Name,
            product.Barcode,
            product.Plu,
            product.UnitPrice,
            product.TaxLabel,
            product.Unit,
            product.CategoryId,
            categoryName,
            product.PreparationStation,
            product.StockTracked,
            product.CurrentStock,
            product.MinStockLevel,
            product.IsActive);
    }
}
