using MediatR;

namespace JalteTia.Application.AdvanceReports.Queries;

/// <summary>
/// One customer's advances and the final invoices that reference them.
/// </summary>
public record GetPerCustomerAdvanceLedgerQuery(int CustomerId) : IRequest<List<AdvanceLedgerEntry>>;
