/*
 * Creates a room and its bed slots and amenity links using two saves. The room row is saved first
 * so that its id exists. Then one child row is added per bed slot and per amenity id, and those
 * rows are saved together before an audit entry is written. A new room always starts active with
 * Clean housekeeping status.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using FluentValidation;
using MediatR;

namespace JalteTia.Application.Hotel.Commands;

public record CreateRoomCommand(
    int FloorId,
    string Number,
    string? Name,
    int RoomTypeId,
    int Capacity,
    decimal? SizeSqm,
    bool IsAccessible,
    IReadOnlyList<BedSlotInput> BedSlots,
    IReadOnlyList<int> AmenityIds,
    decimal DefaultNightlyRate,
    double PositionX,
    double PositionY,
    double Width,
    double Height,
    MapShape Shape,
    string? Notes,
    int CashierId) : IRequest<CreateRoomResponse>;

public record CreateRoomResponse(int Id);

public sealed class CreateRoomHandler : IRequestHandler<CreateRoomCommand, CreateRoomResponse>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;

    public CreateRoomHandler(IJalteTiaDbContext db, IAuditLogger audit)
    {
        _db = db;
        _audit = audit;
    }

    public async Task<CreateRoomResponse> Handle(CreateRoomCommand c, CancellationToken ct)
    {
        // Capturing the time once makes CreatedAt and UpdatedAt identical on the new room.
        var now = DateTime.UtcNow;
        var room = new Room
        {
            FloorId = c.FloorId,
            Number = c.Number,
            Name = c.Name,
            RoomTypeId = c.RoomTypeId,
            Capacity = c.Capacity,
            SizeSqm = c.SizeSqm,
            IsAccessible = c.IsAccessible,
            DefaultNightlyRate = c.DefaultNightlyRate,
            HousekeepingStatus = Domain.Enums.HousekeepingStatus.Clean,
            IsActive = true,
            PositionX = c.PositionX,
            PositionY = c.PositionY,
            Width = c.Width,
            Height = c.Height,
            Shape = c.Shape,
            Notes = c.Notes,
            CreatedAt = now,
            UpdatedAt = now,
        };
        _db.Rooms.Add(room);
        // This first save fills room.Id, which every bed slot and amenity row below needs as its
        // RoomId.
        await _db.SaveChangesAsync(ct);

        // The lists are added as given, one row per element. An empty list adds no rows.
        foreach (var b in c.BedSlots)
        {
            _db.RoomBedSlots.Add(new RoomBedSlot
            {
                RoomId = room.Id,
                BedTypeId = b.BedTypeId,
                Count = b.Count,
            });
        }
        foreach (var amenityId in c.AmenityIds)
        {
            _db.RoomAmenities.Add(new RoomAmenity
            {
                RoomId = room.Id,
                AmenityId = amenityId,
            });
        }
        // This second save stores all the bed slot and amenity rows added in the loops above.
        await _db.SaveChangesAsync(ct);

        // The audit entry records only the room's id, floor and number, not the full set of
        // fields.
        await _audit.LogAsync(c.CashierId, "CreateRoom", "Room", room.Id.ToString(),
            newValue: new { room.Id, room.FloorId, room.Number });

        return new CreateRoomResponse(room.Id);
    }
}
