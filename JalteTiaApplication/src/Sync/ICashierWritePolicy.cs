namespace JalteTia.Application.Sync;

/// <summary>
/// Gates cashier writes on a client.
/// </summary>
public interface ICashierWritePolicy
{
    /// <summary>
    /// Decides whether this client may change cashier records.
    /// </summary>
    Task<bool> CanWriteCashiersAsync(CancellationToken ct = default);
}
