/*
 * Declares catalog item records plus three MediatR query records, each requesting a read-only list
 * of one item kind, with IncludeArchived defaulting to false.
 */
using MediatR;

namespace JalteTia.Application.Hotel.Catalog.Queries;

/// <summary>
/// Icon may be null; records compare by value, not reference.
/// </summary>
public record AmenityItem(int Id, string Name, string? Icon, int SortOrder, bool IsActive);

public record BedTypeItem(int Id, string Name, int SleepCapacity, bool IsActive);

public record RoomTypeItem(int Id, string Name, string? Description, int SortOrder, bool IsActive);

/// <summary>
/// The type argument of IRequest fixes what the matching MediatR handler must return.
/// </summary>
public record ListAmenitiesQuery(bool IncludeArchived = false) : IRequest<IReadOnlyList<AmenityItem>>;

public record ListBedTypesQuery(bool IncludeArchived = false) : IRequest<IReadOnlyList<BedTypeItem>>;

public record ListRoomTypesQuery(bool IncludeArchived = false) : IRequest<IReadOnlyList<RoomTypeItem>>;
