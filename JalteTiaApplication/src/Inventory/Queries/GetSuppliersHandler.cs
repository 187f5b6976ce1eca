/*
 * Lists suppliers sorted by name and leaves out inactive ones unless the query asks for them.
 * Every supplier is loaded first, then filtered and mapped to DTOs in memory.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Domain.Entities;

namespace JalteTia.Application.Inventory.Queries;

public class GetSuppliersHandler : IRequestHandler<GetSuppliersQuery, List<SupplierDto>>
{
    private readonly JalteTia.Application.Common.Interfaces.IJalteTiaDbContext _dbContext;

    public GetSuppliersHandler(JalteTia.Application.Common.Interfaces.IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<SupplierDto>> Handle(GetSuppliersQuery query, CancellationToken cancellationToken)
    {
        var suppliers = await _dbContext.Suppliers.ToListAsync(cancellationToken);

        // When IncludeInactive is false, only active suppliers remain. When it is true, every
        // supplier is returned.
        if (!query.IncludeInactive)
        {
            suppliers = suppliers.Where(s => s.IsActive).ToList();
        }

        // Sorting runs in memory after filtering, so names are ordered by the default string
        // comparer rather than by the database.
        return suppliers
            .OrderBy(s => s.Name)
            .Select(s => new SupplierDto(
                s.Id,
                s.Name,
                s.Code,
                s.Email,
                s.Phone,
                s.ContactPerson,
                s.PaymentTerms,
                s.Currency,
                s.IsActive))
            .ToList();
    }
}
