namespace JalteTia.Application.Sync;

/// <summary>
/// Keeps the local read-only supplier mirror in step with the Host.
/// </summary>
public interface ISupplierSyncService
{
    /// <summary>
    /// Pulls suppliers changed since the last seen version and applies
    /// them to the local mirror.
    /// </summary>
    Task HandleSuppliersChangedAsync(CancellationToken ct = default);

    /// <summary>
    /// Regardless of stored version, pulls every supplier.
    /// </summary>
    Task FullPullAsync(CancellationToken ct = default);
}
