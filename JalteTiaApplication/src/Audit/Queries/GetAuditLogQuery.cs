/*
 * A MediatR request for filtered audit log entries, and a response holding one page of items plus
 * the total count.
 */
using MediatR;

namespace JalteTia.Application.Audit.Queries;

/// <summary>
/// Every parameter has a default, so a bare query asks for page 1 with 50 entries.
/// </summary>
public record GetAuditLogQuery(
    string? EventType = null,
    string? EntityType = null,
    int? CashierId = null,
    DateTime? DateFrom = null,
    DateTime? DateTo = null,
    int PageNumber = 1,
    int PageSize = 50) : IRequest<GetAuditLogResponse>;

public record GetAuditLogResponse(
    List<AuditLogEntryDto> Items,
    int TotalCount,
    int PageNumber,
    int PageSize);
