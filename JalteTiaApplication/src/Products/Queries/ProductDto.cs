namespace JalteTia.Application.Products.Queries;

/// <summary>
/// A product as the product queries return it, with its category name resolved (null when the
/// product has no category or the category row is gone).
/// </summary>
public record ProductDto(
    int Id,
    string Name,
    string? Barcode,
    string? Plu,
    decimal UnitPrice,
    string TaxLabel,
    string Unit,
    int? CategoryId,
    string? CategoryName,
    string? PreparationStation,
    bool StockTracked,
    decimal CurrentStock,
    decimal? MinStockLevel,
    bool IsActive);
