using MediatR;

namespace JalteTia.Application.Cart.Commands;

/// <summary>
/// Adds one unit of the active product with this barcode to the current cart.
/// </summary>
public record AddProductByBarcodeCommand(string Barcode) : IRequest<AddProductByBarcodeResponse>;

/// <summary>
/// Success is false when no active product has the barcode; then name and price are null.
/// </summary>
public record AddProductByBarcodeResponse(bool Success, string? ProductName, decimal? UnitPrice);
