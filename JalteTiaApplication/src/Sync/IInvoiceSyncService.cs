namespace JalteTia.Application.Sync;

/// <summary>
/// Upload path for invoices to the Host, with a queue that
/// <see cref="DrainQueueAsync"/> retries.
/// </summary>
public interface IInvoiceSyncService
{
    /// <summary>
    /// Identified by local id; a failed push stays queued for DrainQueueAsync.
    /// </summary>
    Task PushInvoiceAsync(int invoiceId, CancellationToken ct = default);
    Task DrainQueueAsync(CancellationToken ct = default);
}
