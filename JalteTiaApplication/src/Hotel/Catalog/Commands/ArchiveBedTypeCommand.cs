using MediatR;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public record ArchiveBedTypeCommand(int Id, int CashierId) : IRequest<Unit>;
