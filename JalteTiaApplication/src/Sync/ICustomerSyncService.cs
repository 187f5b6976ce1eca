namespace JalteTia.Application.Sync;

/// <summary>
/// Keeps the local customer mirror in step with the Host.
/// </summary>
public interface ICustomerSyncService
{
    /// <summary>
    /// Pulls customers changed since the last seen version and applies
    /// them to the local mirror.
    /// </summary>
    Task HandleCustomersDeltaAsync(CancellationToken ct = default);

    /// <summary>
    /// Regardless of stored version, pulls every customer.
    /// </summary>
    Task FullPullAsync(CancellationToken ct = default);
}
