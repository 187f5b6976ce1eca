using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Application.Products.Commands;

/// <summary>
/// Overwrites the category's name, parent, sort order and active flag; archiving and restoring
/// are this same update with IsActive false or true.
/// </summary>
public class UpdateCategoryHandler : IRequestHandler<UpdateCategoryCommand>
{
    private readonly IJalteTiaDbContext _dbContext;

    public UpdateCategoryHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task Handle(UpdateCategoryCommand command, CancellationToken cancellationToken)
    {
        var category = await _dbContext.Categories.FirstAsync(c => c.Id == command.Id, cancellationToken);

        // Trimmed like CreateCategoryHandler stores it.
        category.Name = command.Name.Trim();
        category.ParentId = command.ParentId;
        category.SortOrder = command.SortOrder;
        category.IsActive = command.IsActive;

        await _dbContext.SaveChangesAsync(cancellationToken);
    }
}
