using MediatR;

namespace JalteTia.Application.Hotel.Catalog.Commands;

/// <summary>Sets <c>SortOrder</c> on each listed amenity to its index in <paramref name="IdsInOrder"/>.</summary>
public sealed record ReorderAmenitiesCommand(
    int CashierId,
    IReadOnlyList<int> IdsInOrder
) : IRequest<Unit>;
