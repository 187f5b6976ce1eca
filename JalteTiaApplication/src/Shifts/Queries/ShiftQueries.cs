/*
 * Read-side contracts for shifts: a MediatR query for one shift's summary, plus the records that
 * carry an open shift, its cash movements and per-type payment totals back to callers.
 */
using JalteTia.Application.Shifts.Commands;
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Shifts.Queries;

/// <summary>
/// Names a shift together with when it opened and the cash float it started with.
/// </summary>
public record CurrentShiftDto(int ShiftId, DateTime OpenedAt, decimal OpeningFloat);

/// <summary>
/// One cash movement as listed in a shift summary's Movements.
/// </summary>
public record CashMovementDto(DateTime CreatedAt, CashMovementType Type, decimal Amount, string Reason);

public record GetShiftSummaryQuery(int ShiftId) : IRequest<ShiftSummaryDto?>;

/// <summary>
/// Running figures of one shift (X report); null from the query when the shift does not exist.
/// </summary>
public record ShiftSummaryDto(
    int ShiftId,
    int CashierId,
    string CashierName,
    DateTime OpenedAt,
    decimal OpeningFloat,
    decimal SalesCash,
    decimal SalesCard,
    decimal CashRefunds,
    decimal CashIn,
    decimal CashOut,
    decimal ExpectedCash,
    decimal InvoiceTotal,
    decimal InvoiceTax,
    int InvoiceCount,
    int CreditNoteCount,
    int InvoicesPending,
    int DocumentsInvalidated,
    int DocumentsRejected,
    List<PaymentTypeSummary> PaymentsByType,
    List<CashMovementDto> Movements);
