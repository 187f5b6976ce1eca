/*
 * Declares a flat row that joins stay, folio, room and customer fields, plus a MediatR request
 * that answers with a read-only list of such rows.
 */
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Stays.Queries;

public record OpenStayListItem(
    int    StayId,
    int    FolioId,
    int    RoomId,
    string RoomNumber,
    string RoomName,
    int    CustomerId,
    string CustomerName,
    DateTime ArrivalUtc,
    DateTime ExpectedDepartureUtc,
    int    AdultCount,
    int    ChildCount,
    decimal NightlyRate,
    decimal FolioTotal,
    int    NightsPosted);

/// <summary>
/// Takes no parameters, so the request itself carries no filter or paging.
/// </summary>
public record GetOpenStaysQuery() : IRequest<IReadOnlyList<OpenStayListItem>>;
