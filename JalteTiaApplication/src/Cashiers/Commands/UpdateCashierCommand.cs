/*
 * MediatR request carrying a cashier's Id plus Name, Role and IsActive values, answered with a
 * bool.
 */
using MediatR;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Cashiers.Commands;

public record UpdateCashierCommand(int Id, string Name, CashierRole Role, bool IsActive) : IRequest<bool>;
