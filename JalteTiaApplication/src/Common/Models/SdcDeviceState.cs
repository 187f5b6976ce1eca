/*
 * Device states; Offline is zero, so it is the default value.
 */
namespace JalteTia.Application.Common.Models;

public enum SdcDeviceState
{
    Offline,
    NoCard,
    CardLocked,
    PinRequired,
    NotInitialized,
    Running,
}
