namespace JalteTia.Application.Sync;

/// <summary>
/// Keeps this store's mirrored organization identity in step with the Host.
/// </summary>
public interface IOrgMetadataSyncService
{
    /// <summary>
    /// Refreshes the mirrored organization identity when the Host signals a change.
    /// </summary>
    Task HandleOrgMetadataChangedAsync(CancellationToken ct = default);
}
