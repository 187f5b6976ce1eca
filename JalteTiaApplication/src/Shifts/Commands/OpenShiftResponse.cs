/*
 * Result of opening a shift: the new shift's identifier and opening time.
 */
namespace JalteTia.Application.Shifts.Commands;

public record OpenShiftResponse(int ShiftId, DateTime OpenedAt);
