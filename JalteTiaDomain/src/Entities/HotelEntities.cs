using JalteTia.Domain.Enums;

namespace JalteTia.Domain.Entities;

public class HotelFloor
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int SortOrder { get; set; }
    public int? Elevation { get; set; }
    public ICollection<Room> Rooms { get; set; } = new List<Room>();
}

public class RoomType
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
}

public class BedType
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int SleepCapacity { get; set; }
    public bool IsActive { get; set; } = true;
}

public class Amenity
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Icon { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
}

public class Room
{
    public int Id { get; set; }
    public int FloorId { get; set; }
    public HotelFloor Floor { get; set; } = null!;
    public int RoomTypeId { get; set; }
    public RoomType RoomType { get; set; } = null!;
    public string Number { get; set; } = string.Empty;
    public string? Name { get; set; }
    public int Capacity { get; set; }
    public decimal? SizeSqm { get; set; }
    public bool IsAccessible { get; set; }
    public decimal DefaultNightlyRate { get; set; }
    public HousekeepingStatus HousekeepingStatus { get; set; }
    public bool IsActive { get; set; } = true;
    public double PositionX { get; set; }
    public double PositionY { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public MapShape Shape { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public ICollection<RoomBedSlot> BedSlots { get; set; } = new List<RoomBedSlot>();
    public ICollection<RoomAmenity> Amenities { get; set; } = new List<RoomAmenity>();
}

public class RoomBedSlot
{
    public int RoomId { get; set; }
    public Room Room { get; set; } = null!;
    public int BedTypeId { get; set; }
    public BedType BedType { get; set; } = null!;
    public int Count { get; set; }
}

public class RoomAmenity
{
    public int RoomId { get; set; }
    public Room Room { get; set; } = null!;
    public int AmenityId { get; set; }
    public Amenity Amenity { get; set; } = null!;
}

public class Stay
{
    public int Id { get; set; }
    public Guid RequestId { get; set; }
    public int RoomId { get; set; }
    public Room Room { get; set; } = null!;
    public int CustomerId { get; set; }
    public Customer Customer { get; set; } = null!;
    public StayStatus Status { get; set; }
    public DateTime ArrivalUtc { get; set; }
    public DateTime ExpectedDepartureUtc { get; set; }
    public DateTime? ActualDepartureUtc { get; set; }
    public int AdultCount { get; set; }
    public int ChildCount { get; set; }
    public decimal NightlyRate { get; set; }
    public decimal? RateOverride { get; set; }
    public int? RatePlanId { get; set; }
    public int OpenedByCashierId { get; set; }
    public int OpenedInShiftId { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public Folio Folio { get; set; } = null!;
}

public class Folio
{
    public int Id { get; set; }
    public Guid RequestId { get; set; }
    public int StayId { get; set; }
    public Stay Stay { get; set; } = null!;
    public FolioStatus Status { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public ICollection<FolioItem> Items { get; set; } = new List<FolioItem>();
}

public class FolioItem
{
    public int Id { get; set; }
    public Guid RequestId { get; set; }
    public int FolioId { get; set; }
    public Folio Folio { get; set; } = null!;
    public FolioItemKind Kind { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal LineTotal { get; set; }
    public int? ProductId { get; set; }
    public DateTime? NightDate { get; set; }
    public DateTime PostedAtUtc { get; set; }
    public int PostedByCashierId { get; set; }
    public int? InvoiceId { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class RoomRateOverride
{
    public int Id { get; set; }
    public Guid RequestId { get; set; }
    public int? RoomTypeId { get; set; }
    public int? RoomId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int DayOfWeekMask { get; set; }
    public decimal Rate { get; set; }
    public int Priority { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
