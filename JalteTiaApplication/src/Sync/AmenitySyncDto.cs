/*
 * Immutable record holding an amenity's id, name, icon, sort order and active flag.
 */
namespace JalteTia.Application.Sync;

public record AmenitySyncDto(
    int Id,
    string Name,
    string Icon,
    int SortOrder,
    bool IsActive);
