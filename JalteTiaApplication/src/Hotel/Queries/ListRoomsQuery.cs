/*
 * Defines a MediatR request that carries room-list filter criteria and is answered with a
 * read-only list of RoomListItem results.
 */
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Hotel.Queries;

/// <summary>
/// IncludeArchived is false when a caller omits it, while every other parameter must be supplied.
/// </summary>
public record ListRoomsQuery(
    int? FloorId,
    IReadOnlyList<int> RoomTypeIds,
    IReadOnlyList<int> BedTypeIds,
    IReadOnlyList<int> AmenityIds,
    int? MinCapacity,
    bool? IsAccessible,
    IReadOnlyList<HousekeepingStatus> HousekeepingStatuses,
    string? TextSearch,
    bool IncludeArchived = false) : MediatR.IRequest<IReadOnlyList<RoomListItem>>;
