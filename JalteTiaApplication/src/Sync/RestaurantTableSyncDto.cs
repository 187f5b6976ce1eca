using JalteTia.Domain.Enums;

namespace JalteTia.Application.Sync;

/// <summary>
/// A restaurant table as the Host sends it; the fields follow the Table entity.
/// </summary>
public record RestaurantTableSyncDto(
    int Id,
    int FloorId,
    string Name,
    int Seats,
    TableShape Shape,
    double PositionX,
    double PositionY,
    double Width,
    double Height,
    bool IsActive
);
