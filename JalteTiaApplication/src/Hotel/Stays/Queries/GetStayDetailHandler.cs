/*
 * Loads one stay by id with its room, guest and folio lines, then maps it in memory into a detail
 * record. A missing id throws KeyNotFoundException rather than returning null.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Stays.Queries;

public sealed class GetStayDetailHandler(IJalteTiaDbContext db)
    : IRequestHandler<GetStayDetailQuery, StayDetail>
{
    public async Task<StayDetail> Handle(GetStayDetailQuery q, CancellationToken ct)
    {
        // The Includes must stay because the mapping below reads Room, Customer and Folio.Items
        // after the query has run.
        var stay = await db.Stays
            .Include(s => s.Room)
            .Include(s => s.Customer)
            .Include(s => s.Folio).ThenInclude(f => f.Items)
            .FirstOrDefaultAsync(s => s.Id == q.StayId, ct)
            ?? throw new KeyNotFoundException($"Stay {q.StayId} not found.");

        // Lines that share a posting time fall back to id order, so the listing stays stable.
        // Removed lines are kept here.
        var lines = stay.Folio.Items
            .OrderBy(i => i.PostedAtUtc).ThenBy(i => i.Id)
            .Select(i => new FolioLine(
                i.Id, i.Kind, i.Description, i.UnitPrice, i.Quantity, i.LineTotal,
                i.PostedAtUtc, i.IsActive))
            .ToList();

        // The final total counts only active lines. Both rates are passed through unmerged.
        return new StayDetail(
            stay.Id,
            stay.RoomId, stay.Room.Number, stay.Room.Name,
            stay.CustomerId, stay.Customer.Name, stay.Customer.Phone,
            stay.Customer.DocumentType, stay.Customer.DocumentNumber,
            stay.ArrivalUtc, stay.ExpectedDepartureUtc, stay.AdultCount, stay.ChildCount,
            stay.NightlyRate, stay.RateOverride, stay.Status,
            lines,
            lines.Where(l => l.IsActive).Sum(l => l.LineTotal));
    }
}
