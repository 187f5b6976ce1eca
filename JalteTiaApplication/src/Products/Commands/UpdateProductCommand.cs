/*
 * MediatR request with new values for the product identified by Id; Barcode, Plu, TaxLabel,
 * CategoryId and MinStockLevel may be null; returns nothing.
 */
using MediatR;

namespace JalteTia.Application.Products.Commands;

public record UpdateProductCommand(
    int Id,
    string Name,
    string? Barcode,
    string? Plu,
    decimal UnitPrice,
    string? TaxLabel,
    string Unit,
    int? CategoryId,
    bool StockTracked,
    decimal? MinStockLevel,
    string? PreparationStation,
    bool IsActive) : IRequest;
