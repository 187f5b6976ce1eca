/*
 * Defines a field-less MediatR request whose response is a list of outstanding-balance DTOs.
 */
using MediatR;
using JalteTia.Application.AdvanceReports;

namespace JalteTia.Application.AdvanceReports.Queries;

public record GetOutstandingBalancesQuery : IRequest<List<OutstandingBalanceDto>>;
