namespace JalteTia.Application.Reports.Queries;

/// <summary>
/// Quantity sold and revenue of one product.
/// </summary>
public record ProductSalesDto(string ProductName, decimal QuantitySold, decimal Revenue);
