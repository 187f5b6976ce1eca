/*
 * Immutable, value-compared category row carrying tree position, product count and active flag.
 */
namespace JalteTia.ViewModels.Pages;

public record CategoryTreeItem(int Id, string Name, int? ParentId, int ProductCount, int Depth, bool IsActive);
