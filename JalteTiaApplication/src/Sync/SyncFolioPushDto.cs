namespace JalteTia.Application.Sync;

/// <summary>
/// DTO de un folio POS con todos sus items para hacer push a QA.
/// </summary>
public record SyncFolioPushDto(
    Guid                     RequestId,
    int                      LocalFolioId,
    string                   Status,
    IReadOnlyList<SyncFolioItemDto> Items
);
