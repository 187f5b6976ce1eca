/*
 * Carries one restaurant floor's id, name and sort position; unlike the hotel floor record, it has
 * no elevation.
 */
namespace JalteTia.Application.Sync;

public record RestaurantFloorSyncDto(
    int Id,
    string Name,
    int SortOrder
);
