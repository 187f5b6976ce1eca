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
/// Response containing paginated shift history.
/// </summary>
public record GetShiftHistoryResponse(
    List<ShiftHistoryItemDto> Items,
    int TotalCount,
    int Page,
    int PageSize
);
