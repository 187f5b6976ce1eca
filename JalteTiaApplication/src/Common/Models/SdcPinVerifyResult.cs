/*
 * Outcomes of a PIN check; Verified is zero, so an unset value reads as Verified.
 */
namespace JalteTia.Application.Common.Models;

public enum SdcPinVerifyResult
{
    Verified,
    IncorrectPin,
    CardLocked,
    NoCard,
    Unreachable,
}
