namespace JalteTia.Application.Sync;

/// <summary>
/// Applies the Host's cashiers into the local read-only mirror.
/// </summary>
public interface ICashierSyncService
{
    /// <summary>
    /// Applies the Host's cashier changes when it signals them.
    /// </summary>
    Task HandleCashiersChangedAsync(CancellationToken ct = default);

    Task FullPullAsync(CancellationToken ct = default);
}
