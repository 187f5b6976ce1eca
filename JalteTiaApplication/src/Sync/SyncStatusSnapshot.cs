/*
 * Carries one sync status with optional device, store, license, endpoint, last-sync time and
 * message.
 */
namespace JalteTia.Application.Sync;

using JalteTia.Domain.Enums;

public record SyncStatusSnapshot(
    SyncStatus Status,
    string? DeviceName,
    string? StoreName,
    int? DeviceId,
    string? LicenseTier,
    string? ApiUrl,
    DateTime? LastSyncAt,
    string? Message);
