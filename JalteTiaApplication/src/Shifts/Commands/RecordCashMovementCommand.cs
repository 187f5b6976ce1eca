/*
 * MediatR request to record a cash movement against a shift, with its reason and approver; it
 * answers with an int.
 */
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Shifts.Commands;

public record RecordCashMovementCommand(
    int ShiftId,
    CashMovementType Type,
    decimal Amount,
    string Reason,
    int ApprovedById) : IRequest<int>;
