namespace JalteTia.Application.Common.Models;

/// <summary>
/// A parked (held) cart sale.
/// </summary>
public record ParkedCartSummary(
    int SaleId,
    int ItemCount,
    decimal Total,
    DateTime CreatedAt);
