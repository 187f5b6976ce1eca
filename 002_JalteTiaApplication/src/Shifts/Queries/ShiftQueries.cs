using JalteTia.Domain.Enums;

namespace JalteTia.Application.Shifts.Queries;

/// <summary>
/// Carries only the opening float; any running cash total has to be worked out elsewhere.
/// </summary>
public record CurrentShiftDto(int ShiftId, DateTime OpenedAt, decimal OpeningFloat);

/// <summary>
/// Has no shift id, so callers must keep track of which shift these belong to.
/// </summary>
public record CashMovementDto(DateTime CreatedAt, CashMovementType Type, decimal Amount, string Reason);
