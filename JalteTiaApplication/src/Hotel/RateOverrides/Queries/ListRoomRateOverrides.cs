/*
 * Immutable records returned when listing room rate overrides, with the rows wrapped in a
 * read-only list.
 */
namespace JalteTia.Application.Hotel.RateOverrides.Queries;

public record RoomRateOverrideRow(
    int Id, int? RoomTypeId, int? RoomId,
    DateTime StartDate, DateTime EndDate,
    int DayOfWeekMask, decimal Rate, int Priority);

public record ListRoomRateOverridesResponse(IReadOnlyList<RoomRateOverrideRow> Items);
