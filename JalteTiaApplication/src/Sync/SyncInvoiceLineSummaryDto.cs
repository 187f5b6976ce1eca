namespace JalteTia.Application.Sync;

/// <summary>
/// Detalle de un item de la factura (POS_INVOICE_ITEM) para desplegar en QA el desglose
/// de lo despachado: que productos y que cantidades concretas salieron en esa venta.
///
/// ProductName va denormalizado: evita que la vista QA tenga que resolver nombres
/// cruzando catálogos remotos que podrían estar desincronizados al momento de consultar.
/// TaxLabel refleja la tasa que se aplicó realmente a este item al cobrar, para que el
/// desglose fiscal cuadre con las tasas reales en lugar de asumir el IVA por defecto.
/// </summary>
public record SyncInvoiceLineSummaryDto(
    int? ProductId,
    string ProductName,
    int? CategoryId,
    decimal Quantity,
    decimal UnitPrice,
    decimal LineTotal,
    string? TaxLabel
);
