namespace JalteTia.Application.Hotel;

// Audit event and entity names used by the hotel handlers (IAuditLogger.LogAsync strings).

public static class AuditAction
{
    public const string RoomArchived = "RoomArchived";
}

public static class AuditActions
{
    public const string Create = "Create";
    public const string StayCheckedInWalkIn = "StayCheckedInWalkIn";
}

public static class AuditEntity
{
    public const string Room = "Room";
}

public static class AuditModules
{
    public const string HotelAmenity = "HotelAmenity";
    public const string HotelBedType = "HotelBedType";
}
