/*
 * Reports whether a push was accepted, with an optional reason and current status, plus two
 * timestamps that are never null.
 */
namespace JalteTia.Application.Sync;

public record PushResponseDto(
    bool Accepted,
    string? Reason,
    string? CurrentStatus,
    DateTime CurrentUpdatedAt,
    DateTime ServerNow
);
