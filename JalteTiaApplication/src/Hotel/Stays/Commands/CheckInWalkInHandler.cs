/*
 * Checks a walk-in check-in in order: the cashier's shift must be open, the room must be active,
 * and the room must not already be occupied. It then reuses or creates the guest's customer
 * record, opens an in-house stay, opens a folio for it, and posts one room-charge line per night.
 * Each save runs on its own, because every later row needs the generated id of the row saved
 * before it: the stay needs the customer, the folio needs the stay, and the items need the folio.
 * An audit entry is written last, and an optional sync push follows.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Constants;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Stays.Commands;

/// <summary>
/// Validates cashier + shift, creates the Stay + initial folio + nightly
/// folio items. Returns the new <c>{StayId, FolioId, CustomerId}</c>.
/// </summary>
/// <remarks>
/// Constructed by Microsoft's DI container; not for manual construction. Mutating — saves the customer,
/// the stay, the folio and the nightly folio items in separate steps, then records an audit entry.
/// </remarks>
public sealed class CheckInWalkInHandler
    : IRequestHandler<CheckInWalkInCommand, CheckInWalkInResponse>
{
    /// <summary>
    /// Shared unit of work; every query and save in Handle goes through it.
    /// </summary>
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;
    /// <summary>
    /// May be null when no sync service is registered; the push at the end is then skipped.
    /// </summary>
    private readonly Sync.IStaySyncService? _staySync;

    /// <summary>
    /// The null default on staySync lets the handler resolve with or without a sync service.
    /// </summary>
    public CheckInWalkInHandler(IJalteTiaDbContext db, IAuditLogger audit,
        Sync.IStaySyncService? staySync = null)
    {
        _db = db;
        _audit = audit;
        _staySync = staySync;
    }

    /// <summary>
    /// Any failed check throws InvalidOperationException before anything is written.
    /// </summary>
    public async Task<CheckInWalkInResponse> Handle(CheckInWalkInCommand c, CancellationToken ct)
    {
        // Validate cashier + shift exist and the shift is Open.
        var shift = await _db.Shifts.AnyAsync(x =>
            x.Id == c.ShiftId
            && x.CashierId == c.CashierId
            && x.Status == ShiftStatus.Open, ct);
        // One query covers three conditions, so a missing shift, a shift owned by another cashier
        // and a closed shift all give the same message.
        if (!shift)
            throw new InvalidOperationException(BusinessRuleMessages.ShiftNotOpenForCashier);

        // Validate room exists + active. Read full entity (not just IsActive)
        // because DefaultNightlyRate is the fallback Stay.NightlyRate.
        var room = await _db.Rooms.FirstOrDefaultAsync(r =>
            r.Id == c.RoomId && r.IsActive, ct)
            ?? throw new InvalidOperationException(string.Format(BusinessRuleMessages.RoomNotAvailableFormat, c.RoomId));

        // Room must not already be occupied.
        var roomOccupied = await _db.Stays.AnyAsync(s =>
            s.RoomId == c.RoomId && s.Status == StayStatus.InHouse, ct);
        // Only InHouse stays block the room, so stays in any other status never prevent a new
        // check-in.
        if (roomOccupied)
            throw new InvalidOperationException(string.Format(BusinessRuleMessages.RoomAlreadyOccupiedFormat, room.Number));

        // One timestamp is shared by every row created below, so CreatedAt, UpdatedAt and
        // PostedAtUtc line up exactly.
        var nowUtc = DateTime.UtcNow;

        // 1) Find or create the Customer. We look up by (DocumentType +
        //    DocumentNumber) among customers that were not merged away.
        //    Otherwise: brand-new customer.
        Customer customer;
        // Returned to the caller so it can tell whether an existing customer was reused.
        bool customerFound;
        var existing = await _db.Customers.FirstOrDefaultAsync(cu =>
            cu.DocumentType == c.Guest.DocumentType
            && cu.DocumentNumber == c.Guest.DocumentNumber
            && cu.MergedIntoId == null, ct);
        if (existing is not null)
        {
            customer = existing;
            customerFound = true;
            // Refresh contact details if the form has fresher values. Only
            // overwrite null/empty cells — don't blow away existing data with
            // a partial walk-in form.
            if (string.IsNullOrEmpty(customer.Phone) && !string.IsNullOrEmpty(c.Guest.Phone))
                customer.Phone = c.Guest.Phone;
            if (string.IsNullOrEmpty(customer.Email) && !string.IsNullOrEmpty(c.Guest.Email))
                customer.Email = c.Guest.Email;
            if (customer.DateOfBirth is null && c.Guest.DateOfBirth is not null)
                customer.DateOfBirth = c.Guest.DateOfBirth;
            if (string.IsNullOrEmpty(customer.Nationality) && !string.IsNullOrEmpty(c.Guest.Nationality))
                customer.Nationality = c.Guest.Nationality;
        }
        else
        {
            customer = new Customer
            {
                Name = c.Guest.Name,
                Phone = c.Guest.Phone,
                Email = c.Guest.Email,
                CustomerType = CustomerType.Retail,
                DateOfBirth = c.Guest.DateOfBirth,
                Nationality = c.Guest.Nationality,
                DocumentType = c.Guest.DocumentType,
                DocumentNumber = c.Guest.DocumentNumber,
                CreatedAt = nowUtc,
                UpdatedAt = nowUtc
            };
            _db.Customers.Add(customer);
            customerFound = false;
        }
        // Saves the new customer or the refreshed contact fields before the stay refers to
        // customer.Id. If a later save fails, this row stays saved.
        await _db.SaveChangesAsync(ct);

        // 2) Open the Stay. NightlyRate priority:
        //    (a) explicit override on the command (e.g. negotiated rate),
        //    (b) otherwise room.DefaultNightlyRate.
        //    The override is also kept in RateOverride so audits can tell
        //    apart "rate set by cashier" vs "falls back to default".
        var effectiveRate = c.NightlyRateOverride ?? room.DefaultNightlyRate;
        // With an override of 80 and a room default of 100, NightlyRate is 80 and RateOverride is
        // 80. With no override, NightlyRate is 100 and RateOverride is null.
        var stay = new Stay
        {
            RequestId = Guid.NewGuid(),
            RoomId = room.Id,
            CustomerId = customer.Id,
            ArrivalUtc = c.ArrivalUtc,
            ExpectedDepartureUtc = c.ExpectedDepartureUtc,
            AdultCount = c.AdultCount,
            ChildCount = c.ChildCount,
            Status = StayStatus.InHouse,
            NightlyRate = effectiveRate,
            RateOverride = c.NightlyRateOverride,
            OpenedByCashierId = c.CashierId,
            OpenedInShiftId = c.ShiftId,
            Notes = c.Notes,
            CreatedAt = nowUtc,
            UpdatedAt = nowUtc
        };
        _db.Stays.Add(stay);
        // Must run before the folio is built, which reads stay.Id.
        await _db.SaveChangesAsync(ct);

        // 3) Open a folio for the stay.
        var folio = new Domain.Entities.Folio
        {
            RequestId = Guid.NewGuid(),
            StayId = stay.Id,
            Status = FolioStatus.Open,
            CreatedAt = nowUtc,
            UpdatedAt = nowUtc
        };
        _db.Folios.Add(folio);
        // Must run before the items are built, which read folio.Id.
        await _db.SaveChangesAsync(ct);

        // 4) Seed nightly line items. Count derived from the dates the cashier
        //    picked, with a minimum of 1 night so the bill never reads $0.
        var nights = (int)(c.ExpectedDepartureUtc.Date - c.ArrivalUtc.Date).TotalDays;
        // Only calendar dates count. Arriving at 23:00 and leaving at 01:00 the next day gives 1
        // night. Arriving and leaving on the same day gives 0, which becomes 1. A departure before
        // arrival gives a negative count, which also becomes 1.
        if (nights < 1) nights = 1;
        for (int i = 0; i < nights; i++)
        {
            // Night i falls on the arrival date plus i days, so three nights charge the arrival
            // date, the day after and the day after that.
            var nightDate = c.ArrivalUtc.Date.AddDays(i);
            // Each line is one night at the effective rate, so LineTotal equals UnitPrice times a
            // Quantity of 1. The folio total is therefore nights times rate.
            _db.FolioItems.Add(new FolioItem
            {
                RequestId = Guid.NewGuid(),
                FolioId = folio.Id,
                Kind = Domain.Enums.FolioItemKind.RoomCharge,
                Description = $"Habitación · noche {nightDate:yyyy-MM-dd}",
                UnitPrice = effectiveRate,
                Quantity = 1m,
                LineTotal = effectiveRate,
                NightDate = nightDate,
                PostedAtUtc = nowUtc,
                PostedByCashierId = c.CashierId,
                CreatedAt = nowUtc,
                UpdatedAt = nowUtc
            });
        }
        // Saves all nightly items in one batch.
        await _db.SaveChangesAsync(ct);

        // Audit row for the walk-in check-in, carrying the night count and
        // the effective nightly rate.
        await _audit.LogAsync(
            c.CashierId,
            AuditActions.StayCheckedInWalkIn,
            nameof(Stay),
            stay.Id.ToString(),
            oldValue: null,
            newValue: new
            {
                stayId = stay.Id,
                roomId = stay.RoomId,
                customerId = stay.CustomerId,
                arrivalUtc = stay.ArrivalUtc,
                expectedDepartureUtc = stay.ExpectedDepartureUtc,
                nightCount = nights,
                nightlyRate = effectiveRate,
            });

        // Runs only after every row is saved and the audit entry is written.
        _staySync?.PushStayAsync(stay.Id);

        // The boolean is customerFound: true when an existing, unmerged customer with the same
        // document was reused.
        return new CheckInWalkInResponse(
            stay.Id,
            folio.Id,
            customer.Id,
            customerFound);
    }
}
