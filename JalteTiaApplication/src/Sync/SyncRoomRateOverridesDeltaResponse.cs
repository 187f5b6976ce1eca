namespace JalteTia.Application.Sync;

/// <summary>
/// Rate overrides changed or deleted on the Host, both keyed by RequestId.
/// </summary>
public record SyncRoomRateOverridesDeltaResponse(
    List<SyncRoomRateOverrideDto> Items,
    List<Guid> DeletedRequestIds,
    DateTime ServerTimestampUtc);

public record SyncRoomRateOverrideDto(
    Guid RequestId,
    int? RoomTypeId,
    int? RoomId,
    DateTime StartDate,
    DateTime EndDate,
    int DayOfWeekMask,
    decimal Rate,
    int Priority,
    DateTime UpdatedAt);
