/*
 * Two MediatR handlers read lookup rows from the database context, drop inactive rows unless the
 * query sets IncludeArchived, sort them, and project each row into an item record returned as a
 * list.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog.Queries;

public sealed class ListAmenitiesHandler(IJalteTiaDbContext db)
    : IRequestHandler<ListAmenitiesQuery, IReadOnlyList<AmenityItem>>
{
    /// <summary>
    /// Rows with equal SortOrder fall back to alphabetical order by Name.
    /// </summary>
    public async Task<IReadOnlyList<AmenityItem>> Handle(ListAmenitiesQuery q, CancellationToken ct)
        => await db.Amenities
            .Where(a => q.IncludeArchived || a.IsActive)
            .OrderBy(a => a.SortOrder).ThenBy(a => a.Name)
            .Select(a => new AmenityItem(a.Id, a.Name, a.Icon, a.SortOrder, a.IsActive))
            .ToListAsync(ct);
}

public sealed class ListBedTypesHandler(IJalteTiaDbContext db)
    : IRequestHandler<ListBedTypesQuery, IReadOnlyList<BedTypeItem>>
{
    /// <summary>
    /// Bed types are ordered by Name alone.
    /// </summary>
    public async Task<IReadOnlyList<BedTypeItem>> Handle(ListBedTypesQuery q, CancellationToken ct)
        => await db.BedTypes
            .Where(b => q.IncludeArchived || b.IsActive)
            .OrderBy(b => b.Name)
            .Select(b => new BedTypeItem(b.Id, b.Name, b.SleepCapacity, b.IsActive))
            .ToListAsync(ct);
}
