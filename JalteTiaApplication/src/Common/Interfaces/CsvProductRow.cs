namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// One product row of the CSV import/export, every column kept as text.
/// </summary>
public record CsvProductRow(
    string Name,
    string Barcode,
    string Plu,
    string Price,
    string TaxLabel,
    string Unit,
    string CategoryName,
    string Subcategory);
