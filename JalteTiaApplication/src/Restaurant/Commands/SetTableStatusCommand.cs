/*
 * Changes a table's status, records which cashier changed it and when, then writes an audit entry
 * and pushes the new status out. The steps run in order: load, skip if unchanged, save, audit,
 * push. If the save throws, neither the audit nor the push happens.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Commands;

public record SetTableStatusCommand : IRequest<Unit>
{
    public int TableId { get; init; }
    public TableStatus Target { get; init; }
    public int CashierId { get; init; }
}

public sealed class SetTableStatusHandler
    : IRequestHandler<SetTableStatusCommand, Unit>
{
    private readonly IJalteTiaDbContext      _db;
    private readonly ITableStatusPushService _push;
    private readonly IAuditLogger            _audit;

    public SetTableStatusHandler(
        IJalteTiaDbContext db,
        ITableStatusPushService push,
        IAuditLogger audit)
    {
        _db    = db;
        _push  = push;
        _audit = audit;
    }

    public async Task<Unit> Handle(SetTableStatusCommand c, CancellationToken ct)
    {
        // FirstAsync throws when no table has this id, so an unknown id ends in an exception.
        var table = await _db.Tables.FirstAsync(t => t.Id == c.TableId, ct);

        // No-op — don't audit/push identical state
        if (table.Status == c.Target) return Unit.Value;

        // The old status is kept before it is overwritten so the audit entry can hold both values.
        var prior     = table.Status;
        // One timestamp is shared by the status fields, the row's update time and the push
        // message, so all of them match.
        var updatedAt = DateTime.UtcNow;

        table.Status                = c.Target;
        table.LastStatusUpdatedAt   = updatedAt;
        table.LastStatusUpdatedBy   = c.CashierId;
        table.UpdatedAt             = updatedAt;

        await _db.SaveChangesAsync(ct);

        // Audit
        await _audit.LogAsync(
            cashierId:     c.CashierId,
            eventType:     "TABLE_STATUS_CHANGED",
            entityType:    "Table",
            entityId:      c.TableId.ToString(),
            oldValue:      prior,
            newValue:      c.Target);

        // Push
        var dto = new TableStatusPushDto(
            RequestId:       Guid.NewGuid(),
            TableId:         c.TableId,
            Status:          c.Target,
            CashierId:       c.CashierId,
            OccurredAtUtc:   updatedAt);
        // The push is not awaited, so the handler returns without waiting for it to finish.
        _ = _push.PushAsync(dto);

        return Unit.Value;
    }
}
