/*
 * Checks an update request before it runs: a positive Id, a name of 2 to 200 characters, a tax ID
 * required unless the customer type is Consumer, and a tax ID held by no other customer, looked up
 * in the database.
 */
using JalteTia.Application.Customers.Queries;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Customers.Commands;

public class UpdateCustomerValidator : AbstractValidator<UpdateCustomerCommand>
{
    public UpdateCustomerValidator(IJalteTiaDbContext dbContext)
    {
        RuleFor(x => x.Id).GreaterThan(0);
        RuleFor(x => x.Name).NotEmpty().WithMessage("Name is required.").Length(2, 200).WithMessage("Name must be between 2 and 200 characters.");
        RuleFor(x => x.TaxId).NotEmpty().When(x => x.CustomerType != CustomerType.Consumer).WithMessage("Tax ID is required for Business and Government customers.");
        RuleFor(x => x.TaxId).MustAsync(async (command, taxId, ct) =>
        {
            if (string.IsNullOrWhiteSpace(taxId)) return true;
            // The tax ID is trimmed before comparing, and the customer's own row is excluded, so
            // resubmitting its unchanged tax ID passes.
            return !await dbContext.Customers.AnyAsync(c => c.TaxId == taxId.Trim() && c.Id != command.Id, ct);
        }).When(x => !string.IsNullOrWhiteSpace(x.TaxId)).WithMessage("Tax ID is already in use by another customer.");
    }
}
