/*
 * MediatR request with new values for the category identified by Id; returns nothing.
 */
using MediatR;

namespace JalteTia.Application.Products.Commands;

public record UpdateCategoryCommand(
    int Id,
    string Name,
    int? ParentId,
    int SortOrder,
    bool IsActive) : IRequest;
