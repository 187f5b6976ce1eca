using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Hotel.Commands;

/// <summary>
/// Updates the editable properties of a room, including its position, size
/// and <see cref="Shape"/> on the floor map.
/// </summary>
/// <param name="RoomId">Room being updated.</param>
/// <param name="FloorId">Floor the room lives on.</param>
/// <param name="Number">Human-readable room number.</param>
/// <param name="Name">Room label.</param>
/// <param name="RoomTypeId">Room type identifier.</param>
/// <param name="Capacity">Max occupants.</param>
/// <param name="SizeSqm">Optional size in square metres.</param>
/// <param name="IsAccessible">Wheelchair-accessible flag.</param>
/// <param name="BedSlots">Bed components of the room.</param>
/// <param name="AmenityIds">Amenity ids to attach.</param>
/// <param name="DefaultNightlyRate">New default nightly rate.</param>
/// <param name="PositionX">Horizontal position on the map.</param>
/// <param name="PositionY">Vertical position on the map.</param>
/// <param name="Width">Width on the map.</param>
/// <param name="Height">Height on the map.</param>
/// <param name="Shape">Render shape on the map.</param>
/// <param name="Notes">Housekeeping/maintenance notes.</param>
/// <param name="CashierId">Audit cashier.</param>
public record UpdateRoomCommand(
    int RoomId,
    int FloorId,
    string Number,
    string? Name,
    int RoomTypeId,
    int Capacity,
    decimal? SizeSqm,
    bool IsAccessible,
    IReadOnlyList<BedSlotInput> BedSlots,
    IReadOnlyList<int> AmenityIds,
    decimal DefaultNightlyRate,
    double PositionX,
    double PositionY,
    double Width,
    double Height,
    MapShape Shape,
    string? Notes,
    int CashierId) : IRequest<Unit>;

public record BedSlotInput(int BedTypeId, int Count);
