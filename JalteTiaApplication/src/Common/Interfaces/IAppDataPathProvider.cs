namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Provides the directory where application data files are stored.
/// </summary>
public interface IAppDataPathProvider
{
    /// <summary>
    /// Gets the full path to the application data directory.
    /// </summary>
    string GetAppDataDir();
}
