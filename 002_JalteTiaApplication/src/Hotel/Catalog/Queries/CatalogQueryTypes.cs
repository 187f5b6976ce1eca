namespace JalteTia.Application.Hotel.Catalog.Queries;

/// <summary>
/// Icon may be null; records compare by value, not reference.
/// </summary>
public record AmenityItem(int Id, string Name, string? Icon, int SortOrder, bool IsActive);

public record BedTypeItem(int Id, string Name, int SleepCapacity, bool IsActive);
