namespace JalteTia.Application.Advance.Models;

/// <summary>
/// One free-text line of an advance invoice. Gtin may be null; Label is the tax label; Total is
/// Quantity × UnitPrice, tax included.
/// </summary>
public record AdvanceLineItem(
    string? Gtin,
    string Name,
    decimal Quantity,
    decimal UnitPrice,
    string Label)
{
    public decimal Total => Quantity * UnitPrice;
}
