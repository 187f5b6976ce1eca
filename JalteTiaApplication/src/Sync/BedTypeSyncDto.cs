/*
 * Immutable record holding a bed type's id, name, sleep capacity and active flag.
 */
namespace JalteTia.Application.Sync;

public record BedTypeSyncDto(
    int Id,
    string Name,
    int SleepCapacity,
    bool IsActive);
