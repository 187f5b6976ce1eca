/*
 * Answers whether a named module is available and reports the current license tier.
 */
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Common.Interfaces;

public interface IFeatureGate
{
    bool IsModuleAvailable(string module);
    LicenseTier CurrentTier { get; }
}
