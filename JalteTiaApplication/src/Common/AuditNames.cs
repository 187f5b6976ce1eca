namespace JalteTia.Application;

// Event, entity and category names the handlers pass to IAuditLogger.LogAsync. They live in the
// root namespace so every handler namespace sees them without an import.

public static class AuditAction
{
    public const string RoomArchived = "RoomArchived";
}

public static class AuditActions
{
    public const string Create = "Create";
    public const string StayCheckedInWalkIn = "StayCheckedInWalkIn";
    public const string StockTakeCompleted = "StockTakeCompleted";
}

public static class LogActions
{
    public const string CloseShift = "ShiftClosed";
}

public static class AuditEntity
{
    public const string Room = "Room";
}

public static class AuditEntities
{
    public const string StockTake = "StockTake";
}

public static class AuditModules
{
    public const string HotelAmenity = "HotelAmenity";
    public const string HotelBedType = "HotelBedType";
}

public static class AuditCategories
{
    public const string Inventory = "Inventory";
}

public static class LogCategories
{
    public const string Shift = "Shift";
}
