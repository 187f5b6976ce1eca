using JalteTia.Domain.Enums;

namespace JalteTia.Application.Hotel.Queries;

/// <summary>One row shown in the room list + on the map.</summary>
public record RoomListItem(
    int Id,
    int FloorId,
    string FloorName,
    string Number,
    string? Name,
    int RoomTypeId,
    string RoomTypeName,
    int Capacity,
    string BedSummary,
    IReadOnlyList<string> AmenityIcons,
    HousekeepingStatus HousekeepingStatus,
    bool IsActive,
    bool IsAccessible,
    double PositionX, double PositionY,
    double Width, double Height,
    MapShape Shape);
