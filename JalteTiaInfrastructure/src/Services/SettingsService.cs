/*
 * Stores string settings as key/value rows through the database context. It can read one key or
 * all keys, or it can insert or update one key and save immediately.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Infrastructure.Services;

public class SettingsService : ISettingsService
{
    private readonly IJalteTiaDbContext _dbContext;

    public SettingsService(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<string?> GetAsync(string key, string? defaultValue = null)
    {
        var s = await _dbContext.Settings.FirstOrDefaultAsync(s => s.Key == key);
        // A stored null value also yields the default rather than null.
        return s?.Value ?? defaultValue;
    }

    public async Task SetAsync(string key, string value)
    {
        var existing = await _dbContext.Settings.FirstOrDefaultAsync(s => s.Key == key);
        if (existing != null)
        {
            existing.Value = value;
        }
        else
        {
            _dbContext.Settings.Add(new Setting { Key = key, Value = value });
        }
        await _dbContext.SaveChangesAsync(default);
    }

    public async Task<Dictionary<string, string>> GetAllAsync()
    {
        // Building the dictionary throws if two rows share the same key.
        return await _dbContext.Settings.ToDictionaryAsync(s => s.Key, s => s.Value);
    }
}
