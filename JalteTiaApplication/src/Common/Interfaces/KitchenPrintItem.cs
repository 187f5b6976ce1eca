namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// One order line for a kitchen ticket; a null PreparationStation goes to the "Kitchen" printer.
/// </summary>
public record KitchenPrintItem(
    string ProductName,
    int Quantity,
    string? PreparationStation,
    string TableName,
    string? Notes = null);
