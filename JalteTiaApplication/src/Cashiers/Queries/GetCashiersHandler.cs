/*
 * Returns every cashier, active or not, as a list of CashierDto sorted by name, or an empty list
 * when there are none.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Cashiers.Queries;

public class GetCashiersHandler : IRequestHandler<GetCashiersQuery, List<CashierDto>>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetCashiersHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<CashierDto>> Handle(GetCashiersQuery query, CancellationToken cancellationToken)
    {
        // Sorting runs in the database query, while the DTO projection runs in memory after
        // ToListAsync has loaded the entities.
        var cashiers = await _dbContext.Cashiers
            .OrderBy(c => c.Name)
            .ToListAsync(cancellationToken);

        return cashiers.Select(c => new CashierDto(
            c.Id,
            c.Name,
            c.Role,
            c.IsActive,
            c.CreatedAt
        )).ToList();
    }
}
