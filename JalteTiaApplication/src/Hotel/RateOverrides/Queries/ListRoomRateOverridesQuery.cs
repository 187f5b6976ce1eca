namespace JalteTia.Application.Hotel.RateOverrides.Queries;

/// <summary>Date-range rate overrides, optionally for the date in `ActiveOnUtc`.</summary>
public record ListRoomRateOverridesQuery(DateTime? ActiveOnUtc = null)
    : MediatR.IRequest<ListRoomRateOverridesResponse>;
