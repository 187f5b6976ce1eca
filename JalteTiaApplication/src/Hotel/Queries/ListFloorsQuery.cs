using MediatR;

namespace JalteTia.Application.Hotel.Queries;

/// <summary>
/// Parameterless record, so all instances compare equal; the handler returns read-only floor
/// summaries.
/// </summary>
public record ListFloorsQuery : IRequest<IReadOnlyList<FloorSummary>>;

/// <summary>
/// One floor with its active rooms counted per housekeeping status value (0 to 3) and in total.
/// </summary>
public record FloorSummary(
    int Id,
    string Name,
    int SortOrder,
    int? Elevation,
    int CleanCount,
    int DirtyCount,
    int OutOfOrderCount,
    int OtherStatusCount,
    int ActiveRoomCount);
