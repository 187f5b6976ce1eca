/*
 * Collapses five device status flags into one SdcDeviceState by a fixed priority order.
 */
namespace JalteTia.Application.Common.Models;

public static class SdcStateMapper
{
	public static SdcDeviceState Map(
		bool isReachable,
		bool isCardPresent,
		bool isCardLocked,
		bool isPinRequired,
		bool isInitialized)
	{
		// The first failing check wins, so Map(false, false, …) returns Offline, not NoCard.
		if (!isReachable) return SdcDeviceState.Offline;
		if (!isCardPresent) return SdcDeviceState.NoCard;
		if (isCardLocked) return SdcDeviceState.CardLocked;
		if (isPinRequired) return SdcDeviceState.PinRequired;
		if (!isInitialized) return SdcDeviceState.NotInitialized;
		return SdcDeviceState.Running;
	}
}
