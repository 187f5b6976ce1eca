/*
 * Carries an activation outcome: a success flag, optional error text and an optional sync profile.
 */
namespace JalteTia.Application.Sync.Commands;

public record ActivateDeviceWithSyncResult(bool Success, string? Error, SyncDeviceProfile? Profile);
