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

    // The status monitor (003) and the settings card (004) name the same states differently.
    Disconnected = NotConfigured,
    Disabled = NotConfigured,
    Authorized = Online,
    Error = Offline,
}
