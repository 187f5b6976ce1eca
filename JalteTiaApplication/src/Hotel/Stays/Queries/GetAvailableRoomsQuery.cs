/*
 * A parameterless MediatR request returns a read-only list of available-room records, each
 * carrying its room type, capacity and default nightly rate; a folio line record sits alongside.
 */
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Hotel.Stays.Queries;

public record AvailableRoom(
    int RoomId,
    string Number,
    string Name,
    int RoomTypeId,
    string RoomTypeName,
    int Capacity,
    decimal DefaultNightlyRate);

/// <summary>
/// LineTotal is passed in as a value of its own, not computed here from UnitPrice and Quantity.
/// </summary>
public record FolioLine(
    int Id,
    FolioItemKind Kind,
    string Description,
    decimal UnitPrice,
    decimal Quantity,
    decimal LineTotal,
    DateTime PostedAtUtc,
    bool IsActive);

public record GetAvailableRoomsQuery() : IRequest<IReadOnlyList<AvailableRoom>>;
