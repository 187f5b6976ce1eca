using JalteTia.Application.Common.Models;

namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Cache for the Pro license probe result.
/// </summary>
public interface ISdcProLicenseCache
{
    /// <summary>
    /// Current gives the cached status, GetOrProbeAsync probes when needed, and Invalidate forces a
    /// new probe.
    /// </summary>
    SdcProLicenseStatus Current { get; }
    Task<SdcProLicenseStatus> GetOrProbeAsync(CancellationToken cancellationToken = default);
    void Invalidate();
}
