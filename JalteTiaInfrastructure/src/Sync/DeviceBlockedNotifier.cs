/*
 * Raise notifies every subscriber to Blocked, and does nothing when none are attached.
 */
using JalteTia.Application.Sync;

namespace JalteTia.Infrastructure.Sync;

public class DeviceBlockedNotifier : IDeviceBlockedNotifier
{
    public event System.Action? Blocked;

    public void Raise() => Blocked?.Invoke();
}
