/*
 * MediatR request to set one table to a target status on behalf of a cashier; it returns only
 * Unit.
 */
using MediatR;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Restaurant.Commands;

public record SetTableStatusCommand(
    int TableId,
    TableStatus Target,
    int CashierId) : IRequest<Unit>;
