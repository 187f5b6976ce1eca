/*
 * Resolves a barcode to one active product and maps it to a ProductDto, fetching the category name
 * through a second query. A missing or inactive product yields null rather than an exception.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Application.Products.Queries;

public record GetProductByBarcodeQuery(string Barcode) : IRequest<ProductDto?>;

public class GetProductByBarcodeHandler : IRequestHandler<GetProductByBarcodeQuery, ProductDto?>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetProductByBarcodeHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<ProductDto?> Handle(GetProductByBarcodeQuery query, CancellationToken cancellationToken)
    {
        // Because IsActive is required, an inactive product reads as not found. No ordering is
        // applied, so if several active rows share a barcode, whichever the database returns first
        // is used.
        var product = await _dbContext.Products
            .FirstOrDefaultAsync(p => p.Barcode == query.Barcode && p.IsActive, cancellationToken);

        if (product == null) return null;

        // The category query runs only when CategoryId is set; if no category row has that Id,
        // categoryName stays null.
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
