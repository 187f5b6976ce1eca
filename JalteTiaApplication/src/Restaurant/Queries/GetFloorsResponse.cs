namespace JalteTia.Application.Restaurant.Queries;

public record GetFloorsResponse(List<FloorDto> Floors);

/// <summary>
/// Status and Shape travel as text; the ActiveOrder* values are null when the table has no open
/// order.
/// </summary>
public record TableDto(
    int Id,
    string Name,
    int Seats,
    string Shape,
    double PositionX,
    double PositionY,
    double Width,
    double Height,
    string Status,
    int? ActiveOrderId,
    DateTime? ActiveOrderOpenedAt,
    decimal? ActiveOrderTotal,
    int? ActiveOrderItemCount);
