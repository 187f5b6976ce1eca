/*
 * Records that carry one room's full detail; a MediatR request by room id is answered with a
 * RoomDetail, which nests bed and amenity lists.
 */
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Hotel.Queries;

/// <summary>
/// Full detail of a single room.
/// </summary>
public record RoomDetail(
    int Id,
    int FloorId,
    string FloorName,
    string Number,
    string? Name,
    int RoomTypeId,
    string RoomTypeName,
    int Capacity,
    decimal? SizeSqm,
    bool IsAccessible,
    decimal DefaultNightlyRate,
    HousekeepingStatus HousekeepingStatus,
    bool IsActive,
    double PositionX, double PositionY, double Width, double Height,
    MapShape Shape,
    string? Notes,
    IReadOnlyList<BedSlotLine> BedSlots,
    IReadOnlyList<AmenityLine> Amenities);

/// <summary>
/// One bed type in the room, with how many beds of that type it holds.
/// </summary>
public record BedSlotLine(int BedTypeId, string BedTypeName, int Count);

public record AmenityLine(int AmenityId, string Name);

/// <summary>
/// Handled through MediatR's pipeline, its response typed as RoomDetail.
/// </summary>
public record GetRoomDetailQuery(int RoomId) : MediatR.IRequest<RoomDetail>;
