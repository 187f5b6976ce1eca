/*
 * Declares one stay's detail record, with optional customer phone and identity-document fields and
 * its folio lines, plus a MediatR request, keyed by stay id, that returns it.
 */
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Domain.Interfaces;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Stays.Queries;

/// <summary>
/// RateOverride is a nullable value held beside NightlyRate, and FolioTotal travels as its own
/// value next to the FolioLines list.
/// </summary>
public record StayDetail(
    int    StayId,
    int    RoomId,
    string RoomNumber,
    string RoomName,
    int    CustomerId,
    string CustomerName,
    string? CustomerPhone,
    DocumentType? DocumentType,
    string? DocumentNumber,
    DateTime ArrivalUtc,
    DateTime ExpectedDepartureUtc,
    int    AdultCount,
    int    ChildCount,
    decimal NightlyRate,
    decimal? RateOverride,
    StayStatus Status,
    IReadOnlyList<FolioLine> FolioLines,
    decimal FolioTotal);

public record GetStayDetailQuery(int StayId) : IRequest<StayDetail>;
