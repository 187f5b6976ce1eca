/*
 * Applies name, role and active-flag changes to an existing cashier, returning false for an
 * unknown Id and throwing a validation error rather than leaving no other active Admin.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Cashiers.Commands;

public class UpdateCashierHandler : IRequestHandler<UpdateCashierCommand, bool>
{
    private readonly IJalteTiaDbContext _dbContext;

    public UpdateCashierHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<bool> Handle(UpdateCashierCommand command, CancellationToken cancellationToken)
    {
        var cashier = await _dbContext.Cashiers.FindAsync(new object[] { command.Id }, cancellationToken);
        if (cashier == null) return false;

        // Prevent deactivating last admin
        if ((!command.IsActive || command.Role != CashierRole.Admin) && cashier.Role == CashierRole.Admin)
        {
            // Counts active Admins other than this one: with A and B active, deactivating A finds
            // 1 and proceeds, then deactivating B finds 0 and throws before any field changes, so
            // nothing is saved.
            var activeAdmins = await _dbContext.Cashiers.CountAsync(c => c.Role == CashierRole.Admin && c.IsActive && c.Id != command.Id, cancellationToken);
            if (activeAdmins == 0)
            {
                throw new FluentValidation.ValidationException("No se puede desactivar al último Admin");
            }
        }

        cashier.Name = command.Name;
        cashier.Role = command.Role;
        cashier.IsActive = command.IsActive;

        await _dbContext.SaveChangesAsync(cancellationToken);
        return true;
    }
}
