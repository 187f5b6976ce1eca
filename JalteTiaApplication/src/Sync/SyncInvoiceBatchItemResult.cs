namespace JalteTia.Application.Sync;

/// <summary>
/// Resultado de procesar un item del lote en QA. Id es la llave del registro local
/// (POS_INVOICE.Id o POS_FOLIO.Id segun corresponda).
/// </summary>
public record SyncInvoiceBatchItemResult(
    Guid   RequestId,
    int?   Id,
    bool   Success,
    string? Error
);
