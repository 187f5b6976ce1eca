/*
 * Posts room-service sales as charge lines on a guest folio. The cashier must have an open shift,
 * the folio must be open, and its stay must be checked in. One item is added per command line, and
 * all items plus the folio and stay timestamps are saved in one call. After the save, an audit
 * entry is written and a stay sync push is started if that service is present.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Folio.Commands;

public sealed class PostRoomServiceToFolioHandler : IRequestHandler<PostRoomServiceToFolioCommand, PostRoomServiceToFolioResponse>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;
    private readonly JalteTia.Application.Sync.IStaySyncService? _staySync;

    public PostRoomServiceToFolioHandler(IJalteTiaDbContext db, IAuditLogger audit, JalteTia.Application.Sync.IStaySyncService? staySync = null)
    {
        _db = db;
        _audit = audit;
        _staySync = staySync;
    }

    public async Task<PostRoomServiceToFolioResponse> Handle(PostRoomServiceToFolioCommand c, CancellationToken ct)
    {
        // The shift must match both the given id and the cashier and be open; otherwise nothing is
        // loaded or written.
        var shiftOk = await _db.Shifts.AnyAsync(s =>
            s.Id == c.ShiftId && s.CashierId == c.CashierId && (int)s.Status == (int)ShiftStatus.Open, ct);
        if (!shiftOk)
            throw new InvalidOperationException("Turno fechado ou operador nao autorizado.");

        // The stay is loaded with the folio because its status is checked and its UpdatedAt is set
        // below.
        var folio = await _db.Folios
            .Include(f => f.Stay)
            .FirstOrDefaultAsync(f => f.Id == c.FolioId, ct)
            ?? throw new KeyNotFoundException($"Folio {c.FolioId} nao encontrado.");

        if (folio.Status != FolioStatus.Open)
            throw new InvalidOperationException($"Folio {folio.Status} nao aceita nova venda.");

        if (folio.Stay.Status != StayStatus.CheckedIn)
            throw new InvalidOperationException($"Estadia esta {folio.Stay.Status}; venda so com hospede hospedado.");

        // One timestamp is shared by every new item, the folio and the stay, so they all carry the
        // same time.
        var now = DateTime.UtcNow;
        // With an empty Lines list, no item is added, but the timestamps are still saved and the
        // audit records 0 lines and a total of 0.
        foreach (var line in c.Lines)
        {
            _db.FolioItems.Add(new FolioItem
            {
                RequestId = Guid.NewGuid(),
                FolioId = folio.Id,
                Kind = FolioItemKind.RoomService,
                Description = line.Description,
                UnitPrice = line.UnitPrice,
                Quantity = line.Quantity,
                LineTotal = line.UnitPrice * line.Quantity,
                PostedAtUtc = now,
                PostedByCashierId = c.CashierId,
                ProductId = line.ProductId,
                IsActive = true,
                CreatedAt = now,
                UpdatedAt = now
            });
        }

        folio.UpdatedAt = now;
        folio.Stay.UpdatedAt = now;
        await _db.SaveChangesAsync(ct);

        // Auditing runs only after a successful save; Teor is the sum of the same price × quantity
        // products stored as line totals.
        await _audit.LogAsync(c.CashierId, "PostRoomService", "Folio",
            folio.Id.ToString(),
            null,
            new
            {
                FolioId = folio.Id,
                StayId = folio.StayId,
                Lines = c.Lines.Count,
                Teor = c.Lines.Sum(l => l.UnitPrice * l.Quantity),
                SourceOrderId = c.SourceOrderId
            },
            null);

        // If no sync service was injected, this is skipped; the returned task is not awaited, so
        // the response does not wait for the push.
        _staySync?.PushStayAsync(folio.StayId);

        return new PostRoomServiceToFolioResponse(folio.StayId, c.Lines.Count);
    }
}
