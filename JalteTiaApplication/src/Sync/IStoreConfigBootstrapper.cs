namespace JalteTia.Application.Sync;

/// <summary>
/// Runs the first-run setup of the store's configuration.
/// </summary>
public interface IStoreConfigBootstrapper
{
    /// <summary>
    /// Takes the local app data folder the setup works in.
    /// </summary>
    Task<BootstrapResult> RunAsync(string appDataDir, CancellationToken ct = default);
}
