using MediatR;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public record ArchiveRoomTypeCommand(int Id, int CashierId) : IRequest<Unit>;
