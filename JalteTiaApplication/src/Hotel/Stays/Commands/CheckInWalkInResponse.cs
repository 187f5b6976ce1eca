namespace JalteTia.Application.Hotel.Stays.Commands;

/// <summary>Response after a walk-in stay is created.</summary>
public record CheckInWalkInResponse(
    int StayId,
    int FolioId,
    int CustomerId,
    bool CustomerReused);
