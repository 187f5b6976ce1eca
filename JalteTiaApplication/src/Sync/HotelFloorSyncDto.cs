/*
 * Carries one hotel floor's id, name and sort position, plus an elevation that may be null.
 */
namespace JalteTia.Application.Sync;

public record HotelFloorSyncDto(
    int Id,
    string Name,
    int SortOrder,
    int? Elevation
);
