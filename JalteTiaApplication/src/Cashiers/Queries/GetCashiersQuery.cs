/*
 * Parameterless MediatR query answered with a list of CashierDto records, each holding a cashier's
 * fields and creation time.
 */
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Cashiers.Queries;

public record CashierDto(int Id, string Name, CashierRole Role, bool IsActive, DateTime CreatedAt);
public record GetCashiersQuery : IRequest<List<CashierDto>>;
