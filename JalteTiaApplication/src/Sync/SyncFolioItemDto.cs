namespace JalteTia.Application.Sync;

/// <summary>
/// DTO de un item de folio POS a enviar a QA. RequestId es la llave de idempotencia.
/// Se usa tanto al pushear items pendientes de un folio abierto como al cerrar y pushear.
/// </summary>
public record SyncFolioItemDto(
    Guid     RequestId,
    int      LocalId,
    string   Kind,          // "Product" | "NonProductSale"
    string   Description,
    decimal  UnitPrice,
    decimal  Quantity,
    decimal  LineTotal,
    DateTime PostedAtUtc,
    int      PostedByCashierId,
    int?     ProductId,
    bool     IsActive,
    DateTime? NightDate = null     // Noche comercial a la que pertenece el item (POS->SERVIDOR)
);
