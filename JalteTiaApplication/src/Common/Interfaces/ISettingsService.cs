/*
 * Reads and writes string settings by key, one at a time with an optional fallback, or all at
 * once.
 */
namespace JalteTia.Application.Common.Interfaces;

public interface ISettingsService
{
    Task<string?> GetAsync(string key, string? defaultValue = null);
    Task SetAsync(string key, string value);
    Task<Dictionary<string, string>> GetAllAsync();
}
