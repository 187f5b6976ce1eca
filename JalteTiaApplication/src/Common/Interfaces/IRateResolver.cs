namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Resolves the effective nightly rate for a room on a given night.
/// </summary>
public interface IRateResolver
{
    /// <summary>
    /// Rates are resolved per night, so a stay's total is the sum of its nights.
    /// </summary>
    Task<decimal> ResolveRateForNightAsync(int roomId, int stayId, DateTime nightDate, CancellationToken ct = default);
}
