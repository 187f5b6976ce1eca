/*
 * MediatR request to open a cashier's shift with a starting cash float, answered by
 * OpenShiftResponse.
 */
using MediatR;

namespace JalteTia.Application.Shifts.Commands;

public record OpenShiftCommand(int CashierId, decimal OpeningFloat) : IRequest<OpenShiftResponse>;
