namespace JalteTia.Application.Sync;

/// <summary>
/// Cross-project signal raised when the Host blocks this device.
/// </summary>
public interface IDeviceBlockedNotifier
{
    /// <summary>
    /// Subscribers are told when Raise is called.
    /// </summary>
    event Action? Blocked;

    void Raise();
}
