using JalteTia.Domain.Enums;

namespace JalteTia.Application.Sync;

/// <summary>
/// The store's whole layout configuration (rooms, tables, catalogs) in one reply.
/// </summary>
public record StoreConfigSnapshotDto(
    PropertyKind? PropertyKind,
    IReadOnlyList<HotelFloorSyncDto> HotelFloors,
    IReadOnlyList<RoomSyncDto> Rooms,
    HotelCatalogsSyncDto HotelCatalogs,
    IReadOnlyList<RestaurantFloorSyncDto> Floors,
    IReadOnlyList<RestaurantTableSyncDto> Tables
);
