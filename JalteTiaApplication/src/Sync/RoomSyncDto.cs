using JalteTia.Domain.Enums;

namespace JalteTia.Application.Sync;

/// <summary>
/// A hotel room as the Host sends it; the fields follow the Room entity.
/// </summary>
public record RoomSyncDto(
    int Id,
    int FloorId,
    string Number,
    string Name,
    int RoomTypeId,
    int Capacity,
    decimal? SizeSqm,
    bool IsAccessible,
    decimal DefaultNightlyRate,
    HousekeepingStatus HousekeepingStatus,
    bool IsActive,
    double PositionX,
    double PositionY,
    double Width,
    double Height,
    MapShape Shape,
    string? Notes,
    IReadOnlyList<RoomBedSlotSyncDto> BedSlots,
    IReadOnlyList<int> AmenityIds
);

public record RoomBedSlotSyncDto(
    int BedTypeId,
    int Count
);
