namespace JalteTia.Application.Sync;

public record SyncProductDto(
    int Id, string Name, string? Barcode, string? Plu,
    decimal UnitPrice, string TaxLabel, int? CategoryId, string Unit,
    bool StockTracked, bool IsActive, DateTime UpdatedAt);

public record SyncProductsDeltaResponse(
    DateTime ServerTimestamp, List<SyncProductDto> Items);
