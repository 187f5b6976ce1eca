/*
 * Answers tier and module questions by asking the license service for its current license on every
 * call, so this class keeps no license state of its own.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;

namespace JalteTia.Infrastructure.Security;

public sealed class FeatureGate : IFeatureGate
{
    private readonly ILicenseService _licenseService;

    public FeatureGate(ILicenseService licenseService)
    {
        _licenseService = licenseService;
    }

    public LicenseTier CurrentTier => _licenseService.GetCurrentLicense().Tier;

    public bool IsModuleAvailable(string module) =>
        _licenseService.GetCurrentLicense().ActiveModules.Contains(module);
}
