/*
 * Posts a manager adjustment line onto a folio after checking that the operator has an open shift,
 * the folio exists and is open, and its stay is checked in. The new item and the refreshed folio
 * and stay timestamps are saved in one call. An audit entry is then written and, when a sync
 * service was supplied, a stay push is started without being awaited.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Folio.Commands;

public sealed class AddFolioAdjustmentHandler : IRequestHandler<AddFolioAdjustmentCommand, AddFolioAdjustmentResponse>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;
    /// <summary>
    /// Optional dependency; when it is null the push after saving is skipped.
    /// </summary>
    private readonly JalteTia.Application.Sync.IStaySyncService? _staySync;

    public AddFolioAdjustmentHandler(IJalteTiaDbContext db, IAuditLogger audit, JalteTia.Application.Sync.IStaySyncService? staySync = null)
    {
        _db = db;
        _audit = audit;
        _staySync = staySync;
    }

    public async Task<AddFolioAdjustmentResponse> Handle(AddFolioAdjustmentCommand c, CancellationToken ct)
    {
        // The shift must match the given id, belong to the operator and be open, so a shift owned
        // by another cashier fails the same way as a closed one.
        var shift = await _db.Shifts.AnyAsync(s => s.Id == c.ShiftId && s.CashierId == c.OperatorCashierId && s.Status == JalteTia.Domain.Enums.ShiftStatus.Open, ct);
        if (!shift) throw new InvalidOperationException("A fiscal shift belonging to the operator is required.");
        // Stay is loaded with the folio so the stay status check and timestamp update below need
        // no second query.
        var folio = await _db.Folios.Include(f => f.Stay).FirstOrDefaultAsync(f => f.Id == c.FolioId, ct);
        if (folio is null) throw new KeyNotFoundException($"Folio {c.FolioId} was not found.");
        if (folio.Status != FolioStatus.Open) throw new InvalidOperationException($"A {folio.Status} folio does not accept adjustments.");
        if (folio.Stay.Status != StayStatus.CheckedIn) throw new InvalidOperationException($"A stay marked {folio.Stay.Status} does not accept adjustments.");
        var now = DateTime.UtcNow;
        // LineTotal is derived here, for example a unit price of 12.50 and a quantity of 2 give
        // 25.00.
        var item = new FolioItem { RequestId = Guid.NewGuid(), FolioId = folio.Id, Kind = FolioItemKind.ManagerAdjustment, Description = c.Description, UnitPrice = c.UnitPrice, Quantity = c.Quantity, LineTotal = c.UnitPrice * c.Quantity, PostedAtUtc = now, PostedByCashierId = c.OperatorCashierId, ProductId = null, IsActive = true, CreatedAt = now, UpdatedAt = now };
        _db.FolioItems.Add(item);
        folio.UpdatedAt = now;
        folio.Stay.UpdatedAt = now;
        // The audit entry is written only after this save succeeds.
        await _db.SaveChangesAsync(ct);
        await _audit.LogAsync(c.OperatorCashierId, "FOLIO_ITEM_ADDED.ADJUSTMENT", "FolioItem", item.Id.ToString(), null, new { item.FolioId, folio.StayId, item.Description, item.Quantity, item.UnitPrice, item.LineTotal, c.TaxLabel, c.Reason, c.ManagerCashierId, c.ManagerName }, null);
        // The returned task is discarded, so the response does not wait for the push and its
        // errors are not observed here.
        _ = _staySync?.PushStayAsync(folio.StayId);
        return new AddFolioAdjustmentResponse(item.Id, item.LineTotal);
    }
}
