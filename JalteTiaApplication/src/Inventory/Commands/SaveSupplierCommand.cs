using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Inventory.Commands;

/// <summary>
/// Creates a supplier (Id null) or updates one: the fields the inventory page's supplier form
/// edits. Returns the supplier's id.
/// </summary>
public record SaveSupplierCommand(int? Id, string Name, string? ContactPerson, string? Phone, string? Email, bool IsActive)
    : IRequest<int>;

public class SaveSupplierValidator : AbstractValidator<SaveSupplierCommand>
{
    public SaveSupplierValidator()
    {
        RuleFor(x => x.Name).NotEmpty().WithMessage("Supplier name is required").MaximumLength(200);
    }
}

public class SaveSupplierHandler : IRequestHandler<SaveSupplierCommand, int>
{
    private readonly IJalteTiaDbContext _dbContext;

    public SaveSupplierHandler(IJalteTiaDbContext dbContext) => _dbContext = dbContext;

    public async Task<int> Handle(SaveSupplierCommand command, CancellationToken cancellationToken)
    {
        var supplier = command.Id is int id
            ? await _dbContext.Suppliers.FirstAsync(s => s.Id == id, cancellationToken)
            : _dbContext.Suppliers.Add(new Supplier()).Entity;

        supplier.Name = command.Name.Trim();
        supplier.ContactPerson = command.ContactPerson?.Trim();
        supplier.Phone = command.Phone?.Trim();
        supplier.Email = command.Email?.Trim();
        supplier.IsActive = command.IsActive;

        await _dbContext.SaveChangesAsync(cancellationToken);
        return supplier.Id;
    }
}
