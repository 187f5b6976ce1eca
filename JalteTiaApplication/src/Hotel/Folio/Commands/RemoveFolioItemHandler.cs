/*
 * Cancels one folio line by marking it inactive instead of deleting it, but only if the line is
 * still active and its folio is open. It stamps the line, folio and stay with the same UTC time
 * and saves. It then writes an audit entry with the line's details, the reason and the approving
 * manager, and finally pushes the stay to the sync service when one was supplied.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Folio.Commands;

public sealed class RemoveFolioItemHandler : IRequestHandler<RemoveFolioItemCommand, RemoveFolioItemResponse>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;
    private readonly JalteTia.Application.Sync.IStaySyncService _staySync;

    public RemoveFolioItemHandler(IJalteTiaDbContext db, IAuditLogger audit, JalteTia.Application.Sync.IStaySyncService? staySync = null)
    {
        _db = db;
        _audit = audit;
        // The null-forgiving operator only silences the compiler, so _staySync can still be null
        // at runtime; the later push therefore uses ?. to guard against that.
        _staySync = staySync!;
    }

    public async Task<RemoveFolioItemResponse> Handle(RemoveFolioItemCommand c, CancellationToken ct)
    {
        // The folio and its stay are loaded in the same query because the status check and the
        // timestamps below read and write both of them.
        var item = await _db.FolioItems
            .Include(i => i.Folio).ThenInclude(f => f.Stay)
            .FirstOrDefaultAsync(i => i.Id == c.FolioItemId, ct)
            ?? throw new KeyNotFoundException($"FolioItem {c.FolioItemId} not found.");

        if (!item.IsActive)
            throw new InvalidOperationException("La línea ya fue cancelada.");
        if (item.Folio.Status != Domain.Enums.FolioStatus.Open)
            throw new InvalidOperationException($"El folio está en estado {item.Folio.Status}; no se pueden cancelar líneas.");

        var now = DateTime.UtcNow;
        item.IsActive = false;
        item.UpdatedAt = now;
        item.Folio.UpdatedAt = now;
        item.Folio.Stay.UpdatedAt = now;
        await _db.SaveChangesAsync(ct);

        // The audit runs after the save succeeds, so only a committed cancellation is logged; the
        // before-state is passed as null.
        await _audit.LogAsync(c.OperatorCashierId, "RemoveFolioItem", "FolioItem", item.Id.ToString(),
            null,
            new
            {
                item.FolioId,
                item.Folio.StayId,
                item.Kind,
                item.Description,
                item.LineTotal,
                c.Reason,
                c.ManagerCashierId,
                c.ManagerName,
            });

        // Mantiene al cliente sincronizado: otro dispositivo (cajero, hostess) que
        // esté mirando el folio recibe el delta sin esperar al polling.
        _staySync?.PushStayAsync(item.Folio.StayId);

        return new RemoveFolioItemResponse(item.FolioId, item.Folio.StayId);
    }
}
