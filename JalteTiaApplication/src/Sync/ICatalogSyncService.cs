namespace JalteTia.Application.Sync;

/// <summary>
/// Applies the Host's product/category catalog into the local read-only
/// mirror.
/// </summary>
public interface ICatalogSyncService
{
    /// <param name="entityTypes">
    /// Which delta endpoints the Host said changed.
    /// </param>
    Task HandleCatalogChangedAsync(string[] entityTypes, CancellationToken ct = default);

    /// <summary>
    /// Pulls the whole catalog regardless of what changed.
    /// </summary>
    Task FullPullAsync(CancellationToken ct = default);
}
