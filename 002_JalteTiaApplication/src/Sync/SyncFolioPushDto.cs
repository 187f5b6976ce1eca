namespace JalteTia.Application.Sync;

/// <summary>
/// DTO de un folio POS con todos sus items para hacer push a QA.
/// </summary>
public record SyncFolioPushDto(
    Guid                     FolioRequestId,
    int                      PosFolioId,
    string                   Status,
    IReadOnlyList<SyncFolioItemDto> Items
);
