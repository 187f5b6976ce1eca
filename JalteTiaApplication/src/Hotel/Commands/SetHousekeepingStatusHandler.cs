/*
 * Loads the room and returns success untouched when the status already matches. It checks the
 * cashier's Role only when the room is leaving OutOfOrder, then saves, audits and pushes the
 * change. The save comes first, so audit and push follow only a stored change.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

// Only reception may move a room out of OOO. Every change journals to the audit log and
// pushes a housekeeping delta.
public sealed class SetHousekeepingStatusHandler : IRequestHandler<SetHousekeepingStatusCommand, SetHousekeepingStatusResult>
{
    private readonly IJalteTiaDbContext _ctx;
    private readonly IAuditLogger _audit;
    private readonly IHousekeepingPushService _push;

    public SetHousekeepingStatusHandler(IJalteTiaDbContext db, IAuditLogger audit, IHousekeepingPushService push)
    {
        _ctx = db;
        _audit = audit;
        _push = push;
    }

    public async Task<SetHousekeepingStatusResult> Handle(SetHousekeepingStatusCommand c, CancellationToken ct)
    {
        // FirstAsync throws when no room has the id, rather than returning a failure result.
        var room = await _ctx.Rooms.FirstAsync(r => r.Id == c.RoomId, ct);
        if (room.HousekeepingStatus == c.Target)
            return new SetHousekeepingStatusResult(true);

        if (room.HousekeepingStatus == HousekeepingStatus.OutOfOrder && c.Target != HousekeepingStatus.OutOfOrder)
        {
            var cashier = await _ctx.Cashiers.FirstOrDefaultAsync(x => x.Id == c.CashierId, ct);
            // A missing cashier or a Role below 1 ends here with a failure result, before anything
            // is written.
            if (cashier is null || (int)cashier.Role < 1)
                return new SetHousekeepingStatusResult(false, "Samo recepcija može vratiti sobu iz OOO u slobodnu.");
        }

        var old = room.HousekeepingStatus;
        // The room and the push message share one timestamp.
        var at = DateTime.UtcNow;
        room.HousekeepingStatus = c.Target;
        room.UpdatedAt = at;
        await _ctx.SaveChangesAsync(ct);
        await _audit.LogAsync(c.CashierId, "HousekeepingStatusChanged", "Room", c.RoomId.ToString(), old, c.Target, c.Reason);
        // The push task is discarded, so Handle returns without waiting for it or seeing its
        // errors.
        _ = _push.PushAsync(new HousekeepingPushDto(Guid.NewGuid(), c.RoomId, c.Target, c.CashierId, c.Reason, at));
        return new SetHousekeepingStatusResult(true);
    }
}
