/*
 * Creates an active category and returns its new id with the stored name. CreateCategoryValidator
 * holds the name rules, and the handler itself does no checks.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using FluentValidation;
using MediatR;

namespace JalteTia.Application.Products.Commands;

public record CreateCategoryCommand(string Name, int? ParentId, int SortOrder) : IRequest<CreateCategoryResponse>;
public record CreateCategoryResponse(int Id, string Name);

public class CreateCategoryHandler : IRequestHandler<CreateCategoryCommand, CreateCategoryResponse>
{
    private readonly IJalteTiaDbContext _db;

    public CreateCategoryHandler(IJalteTiaDbContext dbContext)
    {
        _db = dbContext;
    }

    public async Task<CreateCategoryResponse> Handle(CreateCategoryCommand command, CancellationToken cancellationToken)
    {
        // The trimmed name is what gets stored and returned. ParentId is copied as given and is
        // not checked here.
        var category = new Category
        {
            Name = command.Name.Trim(),
            ParentId = command.ParentId,
            SortOrder = command.SortOrder,
            IsActive = true
        };

        _db.Categories.Add(category);
        await _db.SaveChangesAsync(cancellationToken);

        // category.Id is read after SaveChangesAsync, once the save has filled in the generated
        // key.
        return new CreateCategoryResponse(category.Id, category.Name);
    }
}

public class CreateCategoryValidator : AbstractValidator<CreateCategoryCommand>
{
    public CreateCategoryValidator()
    {
        // Only Name is constrained here: it must be non-empty and 2 to 100 characters long.
        // ParentId and SortOrder have no rules.
        RuleFor(x => x.Name).NotEmpty().MinimumLength(2).MaximumLength(100);
    }
}
