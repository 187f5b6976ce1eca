/*
 * Results of a status check; Ok is zero, so it is the default value.
 */
namespace JalteTia.Application.Sync;

public enum SyncStatusCheckOutcome
{
    Ok,

    NotFound,

    NetworkError,
}
