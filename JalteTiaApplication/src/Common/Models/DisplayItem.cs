namespace JalteTia.Application.Common.Models;

/// <summary>
/// Projection of a cart line for the customer-facing display.
/// </summary>
public record DisplayItem(string Name, decimal Quantity, decimal LineTotal);
