/*
 * An immutable record holds one device status reading, with a shared offline value for when the
 * device cannot be reached.
 */
namespace JalteTia.Application.Common.Models;

public record SdcStatusSnapshot(
    bool IsReachable,
    SdcDeviceState State,
    bool IsCardPresent,
    bool IsCardLocked,
    bool IsPinRequired,
    bool IsInitialized,
    bool IsAuditRequired,
    bool IsExpired,
    string SoftwareVersion,
    string DeviceSerialNumber,
    string Make,
    string Model,
    string Uid,
    string LastInvoiceNumber)
{
    /// <summary>
    /// This returns the same instance on every read, with all flags false and all strings null.
    /// </summary>
    public static SdcStatusSnapshot Offline { get; } = new(false, SdcDeviceState.Offline, false, false, false, false,
        false, false, null, null, null, null, null, null);
}
