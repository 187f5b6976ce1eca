/*
 * MediatR request carrying the room, guest, dates, occupancy, optional nightly rate and cashier
 * shift for a walk-in check-in; its handler returns CheckInWalkInResponse.
 */
using MediatR;

namespace JalteTia.Application.Hotel.Stays.Commands;

public record CheckInWalkInCommand(
    int RoomId,
    WalkInGuestInput Guest,
    DateTime ArrivalUtc,
    DateTime ExpectedDepartureUtc,
    int AdultCount, int ChildCount,
    decimal? NightlyRateOverride,
    int CashierId, int ShiftId,
    string? Notes) : IRequest<CheckInWalkInResponse>;
