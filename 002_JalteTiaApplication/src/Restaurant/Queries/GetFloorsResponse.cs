namespace JalteTia.Application.Restaurant.Queries;

public record GetFloorsResponse(List<FloorDto> Floors);

/// <summary>
/// OrderTotal and ItemCount are non-nullable, unlike OrderOpenedAt, so they always hold a value.
/// </summary>
public record TableDto(
    int Id,
    string Name,
    int Seats,
    Domain.Enums.TableStatus Status,
    Domain.Enums.TableShape Shape,
    double PositionX,
    double PositionY,
    double Width,
    double Height,
    int? MergedWithTableId,
    bool IsActive,
    DateTime? OrderOpenedAt,
    decimal OrderTotal,
    int ItemCount);
