namespace JalteTia.Application.Sync;

/// <summary>
/// Gates catalog writes on a client.
/// </summary>
public interface ICatalogWritePolicy
{
    /// <summary>
    /// Decides whether this client may change catalog records.
    /// </summary>
    Task<bool> CanWriteCatalogAsync(CancellationToken ct = default);
}
