/*
 * Checks out an active hotel stay by fiscalizing its unpaid folio items through the SDC client,
 * then storing a Sale, a FiscalInvoice and the new stay, folio and room states. Room-night charges
 * are merged into one summary line, and other items keep their own lines. The same set of lines
 * feeds both the SDC request and the Sale items. Saves run in a fixed order: the sale first, so
 * its Id can go on the invoice, then the invoice together with the status changes, then the links
 * from items to the invoice Id. Audit entries and the optional sync and housekeeping pushes come
 * after the saves.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Stays.Commands;

public sealed class CheckoutStayHandler : IRequestHandler<CheckoutStayCommand, CheckoutStayResponse>
{
    private readonly IJalteTiaDbContext _db;
    private readonly ISdcClient _sdc;
    private readonly ISdcStatusMonitor _statusMonitor;
    private readonly IAuditLogger _audit;
    /// <summary>
    /// Optional services; the null-conditional calls at the end skip each one that was not
    /// supplied.
    /// </summary>
    private readonly IInvoiceSyncService? _invoiceSync;
    private readonly IStaySyncService? _staySync;
    private readonly IHousekeepingPushService? _housekeepingPush;

    public CheckoutStayHandler(
        IJalteTiaDbContext db,
        ISdcClient sdc,
        ISdcStatusMonitor statusMonitor,
        IAuditLogger audit,
        IInvoiceSyncService? invoiceSync = null,
        IStaySyncService? staySync = null,
        IHousekeepingPushService? housekeepingPush = null)
    {
        _db = db;
        _sdc = sdc;
        _statusMonitor = statusMonitor;
        _audit = audit;
        _invoiceSync = invoiceSync;
        _staySync = staySync;
        _housekeepingPush = housekeepingPush;
    }

    public async Task<CheckoutStayResponse> Handle(CheckoutStayCommand c, CancellationToken ct)
    {
        // The shift Id, the cashier and the Open status must all match, so a closed shift or
        // another cashier's shift fails before anything is loaded or sent.
        var callerHasShift = await _db.Shifts.AnyAsync(
            s => s.Id == c.ShiftId && s.CashierId == c.CashierId && s.Status == ShiftStatus.Open, ct);
        if (!callerHasShift)
            throw new InvalidOperationException("Caller does not have an open shift matching ShiftId/CashierId.");

        // Folio items and the room are loaded eagerly because later steps read the items and may
        // change the room's housekeeping status.
        var stay = await _db.Stays
            .Include(s => s.Folio).ThenInclude(f => f.Items)
            .Include(s => s.Room)
            .FirstOrDefaultAsync(s => s.Id == c.StayId, ct)
            ?? throw new KeyNotFoundException($"Stay {c.StayId} not found.");
        if (stay.Status != StayStatus.Active)
            throw new InvalidOperationException($"Stay status is {stay.Status}; only Active stays can be checked out.");

        // Items already linked to an invoice and removed lines are left out. An empty list stops
        // the checkout so that no zero-value receipt is issued.
        var unpaidItems = stay.Folio.Items.Where(i => i.InvoiceId == null && i.IsActive).OrderBy(i => i.CreatedAt).ToList();
        if (unpaidItems.Count == 0)
            throw new InvalidOperationException("Folio has no unpaid items.");

        var roomNightItems = unpaidItems.Where(i => i.Kind == FolioItemKind.RoomCharge).ToList();
        var otherItems = unpaidItems.Where(i => i.Kind != FolioItemKind.RoomCharge).ToList();
        // Every line gets the same tax label: the first label the monitor reports, or "C" when it
        // reports none.
        var taxLabel = _statusMonitor.TaxLabels.Count > 0 ? _statusMonitor.TaxLabels[0].Label : "C";

        // The unpaid room nights go into one summary line. For example, three nights of 50.00 give
        // "Room 3 nights stay" with quantity 3 and a line total of 150.00; room service and
        // adjustments follow as lines of their own.
        var unpaidTotal = roomNightItems.Sum(i => i.LineTotal);
        var nightCount = roomNightItems.Count;
        var sdcLineItems = new List<SdcLineItem>
        {
            new(null, $"Room {nightCount} night{(nightCount == 1 ? string.Empty : "s")} stay", nightCount,
                new List<string> { taxLabel }, stay.NightlyRate, unpaidTotal)
        };
        foreach (var items in otherItems)
        {
            sdcLineItems.Add(new SdcLineItem(null, items.Description, items.Quantity,
                new List<string> { taxLabel }, items.UnitPrice, items.LineTotal));
        }
        // Each line contributes its total, so 150.00 in room nights plus a 20.00 room-service line
        // gives 170.00. That figure is used for the payment, the sale subtotal and the sale total.
        var sdcTotal = sdcLineItems.Sum(i => i.TotalAmount);

        var request = new SdcInvoiceRequest(
            DateAndTimeOfIssue: DateTime.Now,
            Cashier: c.CashierName,
            BuyerId: null, BuyerCostCenterId: null,
            InvoiceType: "Normal",
            TransactionType: "Sale",
            Payment: new List<SdcPaymentItem> { new(sdcTotal, c.PaymentType.ToString()) },
            Items: sdcLineItems);

        // Fiscalization comes before any database write. If this call throws, nothing is saved and
        // the stay remains Active.
        var sdcResult = await _sdc.CreateInvoiceAsync(request, "checkout-stay", ct);

        // The room summary takes sort order 0, and the other items follow in CreatedAt order,
        // matching the SDC line order.
        var sortOrder = 0;
        var sale = new Sale
        {
            CashierId = c.CashierId,
            CustomerId = stay.CustomerId,
            ShiftId = c.ShiftId,
            Status = SaleStatus.Fiscalized,
            Subtotal = sdcTotal,
            DiscountTotal = 0m,
            Total = sdcTotal,
            CreatedAt = DateTime.UtcNow,
            FiscalizedAt = DateTime.UtcNow,
            Items = new List<SaleItem>
            {
                new()
                {
                    // The summary line has no product, while the other items carry their folio
                    // ProductId.
                    ProductId = null,
                    ProductName = $"Room {nightCount} night{(nightCount == 1 ? string.Empty : "s")} stay",
                    TaxLabel = taxLabel,
                    UnitPrice = stay.NightlyRate,
                    Quantity = nightCount,
                    LineTotal = unpaidTotal, LineNet = unpaidTotal, SortOrder = sortOrder++
                },
            }.Concat(otherItems.Select(i => new SaleItem
            {
                ProductId = i.ProductId,
                ProductName = i.Description,
                TaxLabel = taxLabel, UnitPrice = i.UnitPrice, Quantity = i.Quantity, LineTotal = i.LineTotal,
                LineNet = i.LineTotal,
                SortOrder = sortOrder++
            })).ToList(),
            Payments = new List<SalePayment>
                { new() { PaymentType = c.PaymentType, Amount = sdcTotal, } }
        };
        _db.Sales.Add(sale);
        // This first save gives the sale its Id, which the invoice records as SaleId.
        await _db.SaveChangesAsync(ct);

        // Number, counter, total, signature and verification data come from the SDC result.
        // PaymentSummary is the payment type followed by the local total in invariant format, e.g.
        // "... 170.00".
        var invoice = new FiscalInvoice
        {
            RequestId = Guid.NewGuid(),
            InvoiceNumber = sdcResult.InvoiceNumber, InvoiceCounter = sdcResult.InvoiceCounter,
            InvoiceType = InvoiceType.Normal, TransactionType = TransactionType.Sale,
            TotalAmount = sdcResult.TotalAmount,
            SdcDateTime = sdcResult.SdcDateTime,
            VerificationUrl = sdcResult.VerificationUrl, VerificationQRCode = sdcResult.VerificationQRCode,
            Journal = sdcResult.Journal,
            CashierName = c.CashierName, CashierId = c.CashierId,
            SignedBy = sdcResult.SignedBy, Signature = sdcResult.Signature,
            Status = InvoiceStatus.Issued, PaymentSummary = $"{c.PaymentType} {sdcTotal.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}",
            CustomerId = stay.CustomerId, SaleId = sale.Id,
            StayId = stay.Id,
            CreatedAt = DateTime.UtcNow
        };

        // The stay, folio and room share this single timestamp, and the housekeeping push reuses
        // it as OccurredAtUtc.
        var now = DateTime.UtcNow;

        stay.Status = StayStatus.CheckedOut;
        stay.ActualDepartureUtc = now;
        stay.UpdatedAt = now;
        stay.Folio.Status = FolioStatus.Settled;
        stay.Folio.UpdatedAt = now;
        var housekeepingPushNeeded = false;
        // Only a room in Available becomes Dirty. Any other status is left unchanged and gets no
        // housekeeping audit entry or push.
        if (stay.Room.HousekeepingStatus == HousekeepingStatus.Available)
        {
            stay.Room.HousekeepingStatus = HousekeepingStatus.Dirty;
            stay.Room.UpdatedAt = now;
            housekeepingPushNeeded = true;
        }
        _db.FiscalInvoices.Add(invoice);
        // The second save stores the invoice together with the stay, folio and room changes.
        await _db.SaveChangesAsync(ct);
        // The charged items are linked to the stored invoice, so they no longer count as unpaid.
        unpaidItems.ForEach(i => i.InvoiceId = invoice.Id);
        await _db.SaveChangesAsync(ct);
        // Logged only after all three saves have succeeded, with the invoice number and total in
        // the payload.
        await _audit.LogAsync(c.CashierId, "Stay", "CheckedOut", stay.Id.ToString(), null,
            new { StayId = stay.Id, InvoiceId = invoice.Id, InvoiceNumber = invoice.InvoiceNumber, Total = sdcTotal, PaymentType = c.PaymentType }, null);

        if (housekeepingPushNeeded)
        {
            // The old and new housekeeping values are logged, so this entry records the
            // Available-to-Dirty transition.
            await _audit.LogAsync(c.CashierId, "Room", "HousekeepingStatusChanged", stay.RoomId.ToString(),
                HousekeepingStatus.Available, HousekeepingStatus.Dirty,
                $"Room marked Dirty on stay {stay.Id} checkout.");
            // Each push gets a fresh Guid and carries the same timestamp that was written to the
            // stay and the room.
            _housekeepingPush?.PushAsync(new HousekeepingPushDto(
                Guid.NewGuid(),
                RoomId: stay.RoomId,
                Status: HousekeepingStatus.Dirty,
                CashierId: c.CashierId,
                Reason: "stay-checkout",
                OccurredAtUtc: now));
        }
        // The invoice and stay pushes run after every save, so the records they reference already
        // exist in the database.
        _invoiceSync?.PushInvoiceAsync(invoice.Id);
        _staySync?.PushStayAsync(stay.Id);

        // The returned total is the amount reported by the SDC result, not the locally summed
        // sdcTotal.
        return new CheckoutStayResponse(invoice.Id, sdcResult.InvoiceNumber, sdcResult.InvoiceCounter,
            sdcResult.TotalAmount, sdcResult.VerificationUrl, sdcResult.VerificationQRCode, sdcResult.Journal);
    }
}
