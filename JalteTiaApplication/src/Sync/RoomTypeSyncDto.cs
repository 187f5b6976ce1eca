namespace JalteTia.Application.Sync;

public record RoomTypeSyncDto(
    int Id,
    string Name,
    string? Description,
    int SortOrder,
    bool IsActive);
