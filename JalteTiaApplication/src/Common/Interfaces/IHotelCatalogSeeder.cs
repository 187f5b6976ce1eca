namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Populates the hotel catalog if it has not been seeded yet.
/// </summary>
public interface IHotelCatalogSeeder
{
    /// <summary>
    /// Seeds only when the catalog has not been seeded yet, so repeated calls leave existing data
    /// alone.
    /// </summary>
    Task SeedIfNeededAsync(CancellationToken ct = default);
}
