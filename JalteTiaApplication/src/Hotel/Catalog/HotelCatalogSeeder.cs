/*
 * Seeds the hotel catalog with default room types, bed types and amenities once, using a settings
 * row as the marker that the seed was applied. Each default is added only when no row with that
 * name exists. The new rows and the marker are saved together in one SaveChangesAsync call.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Catalog;

public sealed class HotelCatalogSeeder : IHotelCatalogSeeder
{
    private readonly IJalteTiaDbContext _db;

    public HotelCatalogSeeder(IJalteTiaDbContext db) => _db = db;

    public async Task SeedIfNeededAsync(CancellationToken ct = default)
    {
        var setting = await _db.Settings.FirstOrDefaultAsync(s => s.Key == "HotelCatalog.SeedApplied", ct);
        // A missing row, a null value or text that is not an integer all count as 0, so seeding
        // runs; "1" or any higher number skips it.
        var applied = setting?.Value is { } v && int.TryParse(v, out var n) ? n : 0;
        if (applied >= 1) return;

        var roomTypes = new[]
        {
            ("Standard", (string?)null, 0),
            ("Deluxe", null, 1),
            ("Triple", null, 2),
            ("Suite", null, 3),
            ("Executive Suite", null, 4),
            ("Family Room", null, 5),
            ("Junior Suite", null, 6),
            ("Accessible", null, 7),
            ("Studio", null, 8),
        };
        foreach (var (name, desc, sort) in roomTypes)
        {
            // The check is by name only, so an existing row with this name is kept unchanged even
            // if its description or sort order differ.
            if (!_db.RoomTypes.Any(r => r.Name == name))
                _db.RoomTypes.Add(new RoomType { Name = name, Description = desc, SortOrder = sort, IsActive = true });
        }

        var bedTypes = new[]
        {
            ("Single", 1), ("Double", 2), ("Queen", 2), ("King", 2), ("Twin", 1),
            ("Sofa Bed", 2), ("Futon", 2), ("Bunk Bed", 1),
        };
        foreach (var (name, cap) in bedTypes)
        {
            if (!_db.BedTypes.Any(b => b.Name == name))
                _db.BedTypes.Add(new BedType { Name = name, SleepCapacity = cap, IsActive = true });
        }

        var amenities = new[]
        {
            ("Free WiFi", "wifi", 0), ("Air Conditioning", "snowflake", 1), ("Heating", "thermometer", 2),
            ("LCD TV with satellite", "tv", 3), ("Hair dryer", "wind", 4), ("Iron & board", "shirt", 5),
            ("Mini bar", "glass-water", 6), ("Desk / work area", "briefcase", 7), ("Telephone", "phone", 8),
            ("Safe", "lock", 9), ("Robe & slippers", "bathrobe", 10), ("Electric kettle", "mug-hot", 11),
            ("In-room dining service", "utensils", 12), ("Daily housekeeping", "broom", 13),
        };
        foreach (var (name, icon, sort) in amenities)
        {
            if (!_db.Amenities.Any(a => a.Name == name))
                _db.Amenities.Add(new Amenity { Name = name, Icon = icon, SortOrder = sort, IsActive = true });
        }

        // Writing the marker makes later calls return early; an existing row whose value was below
        // 1 is overwritten rather than duplicated.
        if (setting is null)
            _db.Settings.Add(new Setting { Key = "HotelCatalog.SeedApplied", Value = "1" });
        else
            setting.Value = "1";

        await _db.SaveChangesAsync(ct);
    }
}
