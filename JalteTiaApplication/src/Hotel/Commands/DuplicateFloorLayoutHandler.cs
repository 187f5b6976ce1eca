/*
 * Copies each active room on a source floor onto a target floor, with its bed slots and amenities,
 * then writes an audit entry. Handle loads the source rooms with their child rows and gathers the
 * numbers already used on the target floor to pick new room numbers. New rooms are saved before
 * their child rows are added, because those rows take target.Id; map pairs each new room with its
 * source for that second step.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

public sealed class DuplicateFloorLayoutHandler : IRequestHandler<DuplicateFloorLayoutCommand, Unit>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;

    public DuplicateFloorLayoutHandler(IJalteTiaDbContext db, IAuditLogger audit)
    {
        _db = db;
        _audit = audit;
    }

    public async Task<Unit> Handle(DuplicateFloorLayoutCommand c, CancellationToken ct)
    {
        var sources = await _db.Rooms
            .Include(r => r.BedSlots)
            .Include(r => r.Amenities)
            .Where(r => r.FloorId == c.SourceFloorId && r.IsActive)
            .ToListAsync(ct);

        // There is no IsActive filter here, so generated numbers avoid inactive rooms on the
        // target floor as well.
        var existingNumbers = await _db.Rooms
            .Where(r => r.FloorId == c.TargetFloorId)
            .Select(r => r.Number)
            .ToHashSetAsync(ct);

        var map = new List<(Room Target, Room Source)>();
        var now = DateTime.UtcNow;

        foreach (var src in sources)
        {
            // A non-empty mapping entry keyed by the source room's Id is used as given; otherwise
            // a copy-suffixed number is generated.
            var number = c.NumberMapping.TryGetValue(src.Id, out var n) && !string.IsNullOrEmpty(n)
                ? n
                : MakeUnique(src.Number, existingNumbers);
            // Recording each chosen number keeps later rooms in this loop from reusing it, e.g.
            // two sources numbered "101" become "101 (copy)" and "101 (copy 2)".
            existingNumbers.Add(number);

            var target = new Room
            {
                FloorId = c.TargetFloorId,
                Number = number,
                Name = src.Name,
                RoomTypeId = src.RoomTypeId,
                Capacity = src.Capacity,
                SizeSqm = src.SizeSqm,
                IsAccessible = src.IsAccessible,
                DefaultNightlyRate = src.DefaultNightlyRate,
                HousekeepingStatus = src.HousekeepingStatus,
                IsActive = true,
                PositionX = src.PositionX,
                PositionY = src.PositionY,
                Width = src.Width,
                Height = src.Height,
                Shape = src.Shape,
                Notes = src.Notes,
                CreatedAt = now,
                UpdatedAt = now,
            };
            _db.Rooms.Add(target);
            map.Add((target, src));
        }

        await _db.SaveChangesAsync(ct);

        foreach (var (target, src) in map)
        {
            foreach (var slot in src.BedSlots)
                _db.RoomBedSlots.Add(new RoomBedSlot { RoomId = target.Id, BedTypeId = slot.BedTypeId, Count = slot.Count });
            foreach (var amenity in src.Amenities)
                _db.RoomAmenities.Add(new RoomAmenity { RoomId = target.Id, AmenityId = amenity.AmenityId });
        }

        // Second save persists the bed slots and amenities.
        await _db.SaveChangesAsync(ct);

        await _audit.LogAsync(
            c.CashierId,
            "hotel.floor.duplicated",
            "Floor",
            c.TargetFloorId.ToString(),
            null,
            new { SourceFloorId = c.SourceFloorId, TargetFloorId = c.TargetFloorId, RoomCount = map.Count },
            null);

        return Unit.Value;
    }

    private static string MakeUnique(string number, HashSet<string> taken)
    {
        // Tries "N (copy)", then "N (copy 2)", "N (copy 3)" and so on, returning the first one not
        // in taken.
        var candidate = number + " (copy)";
        if (!taken.Contains(candidate)) return candidate;
        for (var i = 2; ; i++)
        {
            var next = $"{number} (copy {i})";
            if (!taken.Contains(next)) return next;
        }
    }
}
