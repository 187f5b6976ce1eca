using MediatR;

namespace JalteTia.Application.Hotel.Catalog.Commands;

public record ArchiveAmenityCommand(int Id, int CashierId) : IRequest<Unit>;
