namespace JalteTia.Application.Sync;

/// <summary>
/// One stay with its guest and folio, pushed to the Host; RequestId is the idempotency key.
/// </summary>
public record SyncStayPushDto(
    Guid RequestId,
    int LocalStayId,
    int TenantId,
    int SourceDeviceId,
    SyncStayCustomerDto Customer,
    int RoomId,
    int? ConnectingRoomId,
    DateTime ArrivalUtc,
    DateTime ExpectedDepartureUtc,
    DateTime? ActualDepartureUtc,
    int AdultCount,
    int ChildCount,
    string Status,
    decimal NightlyRate,
    string? Notes,
    DateTime UpdatedAt,
    SyncFolioPushDto Folio,
    decimal? RateOverride,
    int? RatePlanId);

public record SyncStayPushResponse(int Id);

/// <summary>
/// Stays changed on the Host; ServerNow is the watermark for the next pull.
/// </summary>
public record SyncStaysDeltaResponse(
    List<SyncStayDeltaDto> Items,
    DateTime ServerNow);

public record SyncStayDeltaDto(
    Guid StayRequestId,
    SyncStayCustomerDto Customer,
    int? RoomId,
    DateTime ArrivalUtc,
    DateTime ExpectedDepartureUtc,
    DateTime? ActualDepartureUtc,
    int AdultCount,
    int ChildCount,
    string Status,
    decimal NightlyRate,
    string? Notes,
    DateTime UpdatedAtUtc,
    SyncStayFolioDto Folio);

public record SyncStayFolioDto(
    Guid FolioRequestId,
    string Status,
    List<SyncStayFolioItemDto> Items);

public record SyncStayFolioItemDto(
    Guid ItemRequestId,
    string Kind,
    string Description,
    decimal UnitPrice,
    decimal Quantity,
    decimal LineTotal,
    DateTime PostedAtUtc,
    int PostedByCashierId,
    int? ProductId,
    bool IsActive);
