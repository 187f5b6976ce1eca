using MediatR;

namespace JalteTia.Application.Hotel.Folio.Commands;

public record RemoveFolioItemCommand(
    int FolioItemId,
    string Reason,
    int OperatorCashierId,
    int ManagerCashierId,
    string ManagerName) : IRequest<RemoveFolioItemResponse>;

public record RemoveFolioItemResponse(int FolioId, int StayId);
