using JalteTia.Domain.Enums;

namespace JalteTia.Application.Fiscalization.Queries;

/// <summary>
/// Parameters for paged invoice list, optionally restricted to fiscal invoice types.
/// </summary>
public record GetInvoicesQuery(
    string? SearchTerm = null,
    InvoiceStatus? Status = null,
    InvoiceType? InvoiceType = null,
    TransactionType? TransactionType = null,
    DateTime? DateFrom = null,
    DateTime? DateTo = null,
    int PageNumber = 1,
    int PageSize = 20,
    IReadOnlyCollection<InvoiceType>? InvoiceTypes = null) : MediatR.IRequest<GetInvoicesResponse>;

/// <summary>
/// Response containing paginated invoice list.
/// </summary>
public record GetInvoicesResponse(
    List<InvoiceListDto> Items,
    int TotalCount,
    int PageNumber,
    int PageSize);
