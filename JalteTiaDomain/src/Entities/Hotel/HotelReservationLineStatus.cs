namespace JalteTia.Domain.Entities.Hotel;

// Only GetAvailableRoomsHandler names this namespace; the reservation lines it reads have no table.
public enum HotelReservationLineStatus
{
    Active,
    Cancelled,
}
