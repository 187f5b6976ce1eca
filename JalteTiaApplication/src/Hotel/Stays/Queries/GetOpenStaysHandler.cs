using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Stays.Queries;

public sealed class GetOpenStaysHandler(IJalteTiaDbContext db)
    : IRequestHandler<GetOpenStaysQuery, IReadOnlyList<OpenStayListItem>>
{
    /// <summary>
    /// Loads every open stay with room, guest and folio lines, oldest arrival first; an empty table
    /// yields an empty list.
    /// </summary>
    public async Task<IReadOnlyList<OpenStayListItem>> Handle(GetOpenStaysQuery q, CancellationToken ct)
    {
        var stays = await db.Stays
            .Include(s => s.Room)
            .Include(s => s.Customer)
            .Include(s => s.Folio).ThenInclude(f => f.Items)
            .Where(s => s.Status == StayStatus.Open)
            .OrderBy(s => s.ArrivalUtc)
            .ToListAsync(ct);

        // Mapping runs in memory after the query, so the Includes above must stay. The folio total
        // sums every line that was not removed, whatever its kind.
        return stays.Select(s => new OpenStayListItem(
            s.Id, s.Folio.Id,
            s.RoomId, s.Room.Number, s.Room.Name,
            s.CustomerId, s.Customer.Name,
            s.ArrivalUtc, s.ExpectedDepartureUtc,
            s.AdultCount, s.ChildCount,
            s.RateOverride ?? s.NightlyRate,
            s.Folio.Items.Where(i => i.IsActive).Sum(i => i.LineTotal),
            s.Folio.Items.Count(i => i.Kind == FolioItemKind.RoomCharge))).ToList();
    }
}
