namespace JalteTia.Application.Sync;

public enum SyncStatus
{
    /// <summary>
    /// No Host has been set up yet, unlike Offline.
    /// </summary>
    NotConfigured,

    Online,

    Offline,

    Blocked,
}
