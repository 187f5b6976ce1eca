/*
 * Carries one floor's data, including its list of tables, to query callers.
 */
namespace JalteTia.Application.Restaurant.Queries;

public record FloorDto(int Id, string Name, int SortOrder, List<TableDto> Tables);
