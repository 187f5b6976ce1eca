/*
 * Returns the current license synchronously, reloads it, or activates one from an offline license
 * file path.
 */
using JalteTia.Domain.ValueObjects;

namespace JalteTia.Application.Common.Interfaces;

public interface ILicenseService
{
    LicenseInfo GetCurrentLicense();
    Task<LicenseInfo> ReloadAsync();
    Task<LicenseInfo> ActivateOfflineAsync(string licenseFilePath);
}
