/*
 * MediatR request to set a room's housekeeping status, answered by a success flag with optional
 * error text.
 */
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Hotel.Commands;

public record SetHousekeepingStatusCommand(int RoomId, HousekeepingStatus Target, string Reason, int CashierId)
    : IRequest<SetHousekeepingStatusResult>;

/// <summary>
/// Error defaults to null when the constructor omits it.
/// </summary>
public record SetHousekeepingStatusResult(bool Success, string? Error = null);
