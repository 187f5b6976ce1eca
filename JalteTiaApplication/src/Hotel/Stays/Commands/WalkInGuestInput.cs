using JalteTia.Domain.Enums;

namespace JalteTia.Application.Hotel.Stays.Commands;

/// <summary>
/// Details for a guest without a booking; phone, email, birth date and nationality may be null.
/// </summary>
public record WalkInGuestInput(
    string Name,
    string? Phone,
    string? Email,
    DateTime? DateOfBirth,
    string? Nationality,
    DocumentType DocumentType,
    string DocumentNumber);
