/*
 * Describes one housekeeping status change for a room, with a request Guid, the cashier id, an
 * optional reason and the UTC time it occurred.
 */
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Sync;

public record HousekeepingPushDto(
    Guid RequestId,
    int RoomId,
    HousekeepingStatus Status,
    int CashierId,
    string? Reason,
    DateTime OccurredAtUtc
);
