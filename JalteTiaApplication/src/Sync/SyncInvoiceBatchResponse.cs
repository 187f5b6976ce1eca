namespace JalteTia.Application.Sync;

/// <summary>
/// Respuesta de un envio por lotes a QA: un resultado por cada item del lote.
/// </summary>
public record SyncInvoiceBatchResponse(List<SyncInvoiceBatchItemResult> Results);
