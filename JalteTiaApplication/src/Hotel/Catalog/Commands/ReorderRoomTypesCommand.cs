/*
 * Assigns each listed room type a SortOrder equal to its position in the list, looking rows up one
 * at a time, then saves once and writes one audit entry holding the submitted list under the key
 * "all".
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Commands;

/// <summary>Sets <c>SortOrder</c> on each listed room type to its index in <paramref name="IdsInOrder"/>.</summary>
public sealed record ReorderRoomTypesCommand(
    int CashierId,
    IReadOnlyList<int> IdsInOrder
) : IRequest<Unit>;

public sealed class ReorderRoomTypesHandler : IRequestHandler<ReorderRoomTypesCommand, Unit>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;

    public ReorderRoomTypesHandler(IJalteTiaDbContext db, IAuditLogger audit)
    {
        _db    = db;
        _audit = audit;
    }

    public async Task<Unit> Handle(ReorderRoomTypesCommand c, CancellationToken ct)
    {
        for (var i = 0; i < c.IdsInOrder.Count; i++)
        {
            var id = c.IdsInOrder[i];
            var rt = await _db.RoomTypes.FirstOrDefaultAsync(x => x.Id == id, ct);
            // Unknown ids are skipped but still use up their index, so gaps can appear: for [7,
            // 99, 3] with no row 99, room type 7 gets 0 and room type 3 gets 2.
            if (rt is not null)
                rt.SortOrder = i;
        }
        // One save after the loop commits every changed SortOrder together; an empty list saves
        // nothing but is still audited.
        await _db.SaveChangesAsync(ct);

        await _audit.LogAsync(
            c.CashierId, "RoomType", "ROOM_TYPES_REORDERED", "all",
            null,
            new { IdsInOrder = c.IdsInOrder },
            null);

        return Unit.Value;
    }
}
