/*
 * Reply to an AddFolioAdjustmentCommand, giving the new folio item's id and its line total.
 */
namespace JalteTia.Application.Hotel.Folio.Commands;

public record AddFolioAdjustmentResponse(
    int FolioItemId,
    decimal LineTotal);
