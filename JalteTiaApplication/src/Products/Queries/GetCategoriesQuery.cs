/*
 * Parameterless MediatR request that returns a list of category records, each carrying an optional
 * parent id and a product count.
 */
using JalteTia.Domain.Entities;
using JalteTia.Domain.Interfaces;
using MediatR;

namespace JalteTia.Application.Products.Queries;

public record GetCategoriesQuery : IRequest<List<CategoryDto>>;

public record CategoryDto(
    int Id,
    string Name,
    int? ParentId,
    int SortOrder,
    bool IsActive,
    int ProductCount);
