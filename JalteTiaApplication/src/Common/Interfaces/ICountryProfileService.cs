using JalteTia.Domain.Entities;
using System.Collections.Generic;

namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Service for managing tax country profiles.
/// </summary>
public interface ICountryProfileService
{
    /// <summary>
    /// Gets the currently active country profile, or null if none is configured.
    /// </summary>
    Task<CountryProfile?> GetActiveProfileAsync();

    /// <summary>
    /// Gets all available country profiles.
    /// </summary>
    Task<List<CountryProfile>> GetAllProfilesAsync();

    /// <summary>
    /// Saves a profile.
    /// </summary>
    Task SaveProfileAsync(CountryProfile profile);
}
