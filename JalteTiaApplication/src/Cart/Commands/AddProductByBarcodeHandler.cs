/*
 * Looks up an active product by exact barcode and, if it is found, adds it to the cart and returns
 * its name and unit price. An unknown or inactive barcode gives a failed response with null
 * details and leaves the cart unchanged.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Cart.Commands;

public class AddProductByBarcodeHandler : IRequestHandler<AddProductByBarcodeCommand, AddProductByBarcodeResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ICartService _cartService;

    public AddProductByBarcodeHandler(IJalteTiaDbContext dbContext, ICartService cartService)
    {
        _dbContext = dbContext;
        _cartService = cartService;
    }

    public async Task<AddProductByBarcodeResponse> Handle(AddProductByBarcodeCommand command, CancellationToken cancellationToken)
    {
        var product = await _dbContext.Products
            .FirstOrDefaultAsync(p => p.Barcode == command.Barcode && p.IsActive, cancellationToken);

        if (product is null)
            return new AddProductByBarcodeResponse(false, null, null);

        // Each successful scan adds a quantity of exactly one unit.
        _cartService.AddItem(product, 1m);
        return new AddProductByBarcodeResponse(true, product.Name, product.UnitPrice);
    }
}
