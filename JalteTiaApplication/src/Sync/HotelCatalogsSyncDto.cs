/*
 * Bundles room type, bed type and amenity lists into one record; its equality compares the list
 * references, not their contents.
 */
namespace JalteTia.Application.Sync;

public record HotelCatalogsSyncDto(
    IReadOnlyList<RoomTypeSyncDto> RoomTypes,
    IReadOnlyList<BedTypeSyncDto> BedTypes,
    IReadOnlyList<AmenitySyncDto> Amenities
);
