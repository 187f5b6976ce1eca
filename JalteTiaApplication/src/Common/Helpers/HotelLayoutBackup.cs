/*
 * Reads the hotel floors, rooms, room types, bed types, amenities, floors and tables without
 * change tracking, and writes them together as one indented JSON file in the given directory,
 * returning the file's path. Rooms are loaded with their bed slots and amenities, so those
 * collections are nested inside each room in the output.
 */
using System.IO;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Application.Common.Helpers;

public static class HotelLayoutBackup
{
    public static async Task<string> ExportAsync(IJalteTiaDbContext db, string appDataDir, CancellationToken ct = default)
    {
        var hotelFloors = await db.HotelFloors.AsNoTracking().ToListAsync(ct);
        var rooms = await db.Rooms.AsNoTracking().Include(r => r.BedSlots).Include(r => r.Amenities).ToListAsync(ct);
        var roomTypes = await db.RoomTypes.AsNoTracking().ToListAsync(ct);
        var bedTypes = await db.BedTypes.AsNoTracking().ToListAsync(ct);
        var amenities = await db.Amenities.AsNoTracking().ToListAsync(ct);
        var floors = await db.Floors.AsNoTracking().ToListAsync(ct);
        var tables = await db.Tables.AsNoTracking().ToListAsync(ct);

        var dto = new
        {
            HotelFloors = hotelFloors,
            Rooms = rooms,
            RoomTypes = roomTypes,
            BedTypes = bedTypes,
            Amenities = amenities,
            Floors = floors,
            Tables = tables,
        };

        // Creates the directory when it is absent and does nothing when it already exists.
        Directory.CreateDirectory(appDataDir);
        // The name has one-second UTC precision, so two exports in the same second share a name
        // and the later write replaces the earlier file.
        var fileName = $"rooms-tables-backup-{DateTime.UtcNow:yyyyMMdd-HHmmss}.json";
        var path = Path.Combine(appDataDir, fileName);

        await File.WriteAllTextAsync(path, JsonSerializer.Serialize(dto, new JsonSerializerOptions
        {
            WriteIndented = true,
            ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles
        }), ct);

        return path;
    }
}
