namespace JalteTia.Application.Shifts.Queries;

using MediatR;

/// <summary>
/// Query to get shift history.
/// </summary>
public record GetShiftHistoryQuery(
    DateTime? DateFrom = null,
    DateTime? DateTo = null,
    int? CashierId = null,
    int Page = 1,
    int PageSize = 50
) : IRequest<GetShiftHistoryResponse>;

/// <summary>
/// One closed shift of the history list; the cash figures are those stored when it closed.
/// </summary>
public record ShiftHistoryItemDto(
    int Id,
    int CashierId,
    string CashierName,
    DateTime OpenedAt,
    DateTime? ClosedAt,
    decimal OpeningFloat,
    decimal? ExpectedCash,
    decimal? CountedCash,
    decimal? Discrepancy,
    decimal TotalSales,
    decimal TotalRefunds,
    int InvoiceCount
);

/// <summary>
/// Response containing paginated shift history.
/// </summary>
public record GetShiftHistoryResponse(
    List<ShiftHistoryItemDto> Items,
    int TotalCount,
    int Page,
    int PageSize
);
