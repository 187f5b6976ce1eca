namespace JalteTia.Application.Reports.Queries;

/// <summary>
/// One ranked best seller; Rank starts at 1.
/// </summary>
public record TopSellerDto(int Rank, string ProductName, decimal QuantitySold, decimal Revenue);
