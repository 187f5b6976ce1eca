/*
 * Reports whether first-run setup is still needed by returning true when no cashier holds the
 * Admin role.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Setup.Queries;

public record CheckFirstRunRequiredQuery : IRequest<bool>;

public class CheckFirstRunRequiredHandler(IJalteTiaDbContext dbContext) : IRequestHandler<CheckFirstRunRequiredQuery, bool>
{
    private readonly IJalteTiaDbContext _dbContext = dbContext;

    public async Task<bool> Handle(CheckFirstRunRequiredQuery request, CancellationToken cancellationToken)
    {
        // AnyAsync checks only whether a matching row exists, so an empty Cashiers table yields
        // false here and the query answers true.
        var hasAdmin = await _dbContext.Cashiers.AnyAsync(c => c.Role == CashierRole.Admin, cancellationToken);
        return !hasAdmin;
    }
}
