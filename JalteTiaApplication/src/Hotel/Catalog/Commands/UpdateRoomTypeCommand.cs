using MediatR;

namespace JalteTia.Application.Hotel.Catalog.Commands;

/// <param name="Id">The unique identifier of the room type to update.</param>
/// <param name="Name">The new name for the room type.</param>
/// <param name="Description">The new description for the room type.</param>
/// <param name="SortOrder">The new sort order for the room type.</param>
/// <param name="CashierId">The cashier performing the operation.</param>
public record UpdateRoomTypeCommand(
    int Id,
    string Name,
    string Description,
    int SortOrder,
    int CashierId
) : IRequest<Unit>;
