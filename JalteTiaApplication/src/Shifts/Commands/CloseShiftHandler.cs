using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Shifts.Commands;

/// <summary>
/// Closes an open shift: calculates reconciliation values from persisted data
/// (never from the client request body), stores them on the shift and
/// audit-logs the close. Afterwards the shift is pushed for sync and, when
/// enabled in settings, a backup is built and uploaded.
/// </summary>
public class CloseShiftHandler : IRequestHandler<CloseShiftCommand, CloseShiftResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IAuditLogger _auditLogger;
    private readonly IShiftSyncService _shiftSyncService;
    private readonly ISyncBackupService _syncBackupService;
    private readonly ISettingsService _settings;

    public CloseShiftHandler(
        IJalteTiaDbContext dbContext,
        IAuditLogger auditLogger,
        IShiftSyncService shiftSyncService,
        ISyncBackupService syncBackupService,
        ISettingsService settings)
    {
        _dbContext = dbContext;
        _auditLogger = auditLogger;
        _shiftSyncService = shiftSyncService;
        _syncBackupService = syncBackupService;
        _settings = settings;
    }

    public async Task<CloseShiftResponse> Handle(CloseShiftCommand command, CancellationToken cancellationToken)
    {
        // Read from DB — always server-authoritative
        var shift = await _dbContext.Shifts
            .FirstOrDefaultAsync(s => s.Id == command.ShiftId && s.Status == ShiftStatus.Open, cancellationToken);

        // Both a wrong id and an already-closed shift end up here, so a shift can never be closed
        // twice.
        if (shift is null)
        {
            throw new ValidationException("Open shift not found.");
        }

        // Calculate from persisted data — not from the client request body
        var cashMovements = await _dbContext.ShiftCashMovements
            .Where(m => m.ShiftId == command.ShiftId)
            .ToListAsync(cancellationToken);

        // In counts as cash-in and Out as cash-out. Any other type is left out of expected cash.
        var totalCashIn = cashMovements.Where(m => m.Type == CashMovementType.In).Sum(m => m.Amount);
        var totalCashOut = cashMovements.Where(m => m.Type == CashMovementType.Out).Sum(m => m.Amount);

        var shiftSales = await _dbContext.Sales
            .Where(s => s.ShiftId == command.ShiftId)
            .ToListAsync(cancellationToken);

        var saleIds = shiftSales.Select(s => s.Id).ToList();
        // When the shift has no sales, the payment query is skipped and an empty list is used.
        // Every total built from payments is then 0.
        var payments = saleIds.Count > 0
            ? await _dbContext.SalePayments.Where(p => saleIds.Contains(p.SaleId)).ToListAsync(cancellationToken)
            : new List<SalePayment>();

        var fiscalInvoices = await _dbContext.FiscalInvoices
            .Where(fi => saleIds.Contains(fi.SaleId!.Value))
            .ToListAsync(cancellationToken);

        // Totals and the invoice and refund counts use only issued invoices. The cancel, copy and
        // training counts below use every fiscal invoice for the shift's sales.
        var issuedInvoices = fiscalInvoices.Where(fi => fi.Status == InvoiceStatus.Issued).ToList();

        // Cash taken on issued sales
        var salePaymentTotal = shiftSales.Where(s => s.Status == SaleStatus.Completed).Join(
            payments.Where(p => p.PaymentType == PaymentType.Cash),
            s => s.Id, p => p.SaleId, (s, p) => p.Amount).Sum();

        // Cash paid out on issued refunds
        var refundPaymentTotal = shiftSales.Where(s => s.Status == SaleStatus.Refund).Join(
            payments.Where(p => p.PaymentType == PaymentType.Cash),
            s => s.Id, p => p.SaleId, (s, p) => p.Amount).Sum();

        // Expected cash = opening float + cash sales − cash refunds + cash-ins − cash-outs
        var expectedCash = shift.OpeningFloat
            + salePaymentTotal - refundPaymentTotal + totalCashIn - totalCashOut;

        // A positive value means more cash was counted than expected. For example, counted 480
        // against expected 500 gives −20.
        var leftover = command.CountedCash - expectedCash;

        // Sale invoices count as sales and refund invoices as refunds. Other transaction types are
        // not part of either total.
        var totalSales = issuedInvoices.Where(fi => fi.TransactionType == TransactionType.Sale).Sum(fi => fi.TotalAmount);
        var totalRefunds = issuedInvoices.Where(fi => fi.TransactionType == TransactionType.Refund).Sum(fi => fi.TotalAmount);
        var invoiceCount = issuedInvoices.Count(fi => fi.TransactionType == TransactionType.Sale);
        var refundCount = issuedInvoices.Count(fi => fi.TransactionType == TransactionType.Refund);
        var cancelCount = fiscalInvoices.Count(fi => fi.Status == InvoiceStatus.Cancelled);
        var copyCount = fiscalInvoices.Count(fi => fi.InvoiceType == InvoiceType.Copy);
        var trainingCount = fiscalInvoices.Count(fi => fi.InvoiceType == InvoiceType.Training);

        // Only payments on completed sales are summarised, so refund payments never appear here.
        // Any type other than cash is grouped under "Card". For example, cash 40 and two other
        // types at 10 each give Cash 40 and Card 20.
        var paymentsByType = payments.Where(p => shiftSales.Any(s => s.Id == p.SaleId && s.Status == SaleStatus.Completed))
            .GroupBy(p => p.PaymentType == PaymentType.Cash ? "Cash" : "Card")
            .Select(g => new PaymentTypeSummary(g.Key, g.Sum(p => p.Amount), g.Count())).ToList();

        // Update shift
        shift.Status = ShiftStatus.Closed;
        // The close time is stored in UTC.
        shift.ClosedAt = DateTime.UtcNow;
        shift.ExpectedCash = expectedCash;
        shift.CountedCash = command.CountedCash;
        shift.Discrepancy = leftover;
        shift.TotalSales = totalSales;
        shift.TotalRefunds = totalRefunds;
        shift.InvoiceCount = invoiceCount;

        // Changes are saved before the audit log and the sync push. A push that reads the shift by
        // id will then see it closed.
        await _dbContext.SaveChangesAsync(cancellationToken);

        await _auditLogger.LogAsync(
            shift.CashierId,
            LogActions.CloseShift,
            LogCategories.Shift,
            shift.Id.ToString(),
            oldValue: null,
            newValue: new
            {
                CountedCash = command.CountedCash,
                ExpectedFloat = expectedCash,
                Leftover = leftover
            },
            details: $"Counted: {command.CountedCash}; Expected float: {expectedCash}; Leftover: {leftover}");

        // The id is copied to a local so the background tasks capture only this value, not the
        // tracked entity.
        var shiftId = shift.Id;

        // Type-A push: close calls push so central board status updates.
        // Fire-and-forget.
        _ = Task.Run(async () => { try { await _shiftSyncService.PushShiftAsync(shiftId, CancellationToken.None); } catch { } }, CancellationToken.None);

        // Backup on close (enabled unless the setting says otherwise). Fire-and-forget.
        var backupOnClose = await _settings.GetAsync(SettingKeys.BackupOnShiftClose, "true");
        // A null setting is treated as "true" (the value the backup section saves), and the match
        // ignores case. Only an explicit non-"true" value turns the backup off.
        if (string.Equals(backupOnClose ?? "true", "true", StringComparison.OrdinalIgnoreCase))
        {
            // The backup runs after the response is returned, and any exception it throws is
            // discarded. A failed upload never fails the close.
            _ = Task.Run(async () =>
            {
                try
                {
                    await _syncBackupService.BuildAndUploadAsync($"shift-{shiftId}-close", CancellationToken.None);
                }
                catch { }
            }, CancellationToken.None);
        }

        return new CloseShiftResponse(
            shift.OpeningFloat,
            salePaymentTotal,
            refundPaymentTotal,
            totalCashIn,
            totalCashOut,
            expectedCash,
            command.CountedCash,
            leftover,
            totalSales,
            totalRefunds,
            invoiceCount,
            refundCount,
            cancelCount,
            copyCount,
            trainingCount,
            paymentsByType
        );
    }
}
