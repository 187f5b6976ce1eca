/*
 * Reads and saves country profiles through an injected context and keeps at most one profile
 * active: saving a profile activates it and deactivates every other active profile in the same
 * SaveChangesAsync.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Infrastructure.Services;

public class CountryProfileService : ICountryProfileService
{
    private readonly IJalteTiaDbContext _dbContext;

    public CountryProfileService(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<CountryProfile?> GetActiveProfileAsync()
    {
        return await _dbContext.CountryProfiles.FirstOrDefaultAsync(p => p.IsActive);
    }

    public async Task<List<CountryProfile>> GetAllProfilesAsync()
    {
        return await _dbContext.CountryProfiles.OrderBy(p => p.CountryCode).ToListAsync();
    }

    public async Task SaveProfileAsync(CountryProfile profile)
    {
        // Excluding the profile's own Id keeps it from being switched off. A new profile with Id 0
        // matches no stored row, so every active profile is deactivated.
        var others = await _dbContext.CountryProfiles.Where(p => p.IsActive && p.Id != profile.Id).ToListAsync();
        foreach (var o in others) o.IsActive = false;
        
        profile.IsActive = true;
        // Only Id 0 is added. An existing profile is not attached here, so its edits are saved
        // only if this context already tracks it.
        if (profile.Id == 0) _dbContext.CountryProfiles.Add(profile);
        await _dbContext.SaveChangesAsync();
    }
}
