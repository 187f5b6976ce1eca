using MediatR;

namespace JalteTia.Application.Shifts.Commands;

/// <summary>
/// Decimal keeps the counted cash exact, avoiding binary floating-point rounding of money.
/// </summary>
public record CloseShiftCommand(int ShiftId, decimal CountedCash) : IRequest<CloseShiftResponse>;
