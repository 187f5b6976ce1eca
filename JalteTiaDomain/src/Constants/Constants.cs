namespace JalteTia.Domain.Constants;

public static class BusinessRuleMessages
{
    public const string ShiftNotOpenForCashier = "The cashier has no open shift.";
    public const string RoomNotAvailableFormat = "Room {0} is not available.";
    public const string RoomAlreadyOccupiedFormat = "Room {0} is already occupied.";
}

public static class FeatureFlags
{
    public const bool HotelFeatureEnabled = true;
}
