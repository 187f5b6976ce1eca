/*
 * Hub connection states; Disconnected is zero, so it is the default value.
 */
namespace JalteTia.Application.Sync;

public enum SyncHubState
{
    Disconnected,
    Connecting,
    Connected,
    Reconnecting,
    Blocked,
}
