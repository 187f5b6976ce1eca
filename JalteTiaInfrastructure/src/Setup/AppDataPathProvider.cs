using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Infrastructure.Setup;

/// <summary>
/// Resolves the per-user app-data directory. Matches the path used by the
/// desktop host's createLogger and the API's IAppDataPath so
/// jaltetia.config.json, the SQLite db, and runtime logs all share one home.
/// </summary>
public sealed class AppDataPathProvider : IAppDataPathProvider
{
    public string GetAppDataDir()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
        // Example: on Windows this resolves under the roaming AppData folder, e.g.
        // ...\AppData\Roaming\JalteTia.
        return Path.Combine(appData, "JalteTia");
    }
}
