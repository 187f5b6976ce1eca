using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Customers.Queries;

public class SearchCustomerForSaleHandler(IJalteTiaDbContext dbContext)
    : IRequestHandler<SearchCustomerForSaleQuery, List<CustomerSearchResult>>
{
    /// <summary>
    /// Matches the trimmed term anywhere in the name or the tax ID, ignoring case, ordered by name.
    /// </summary>
    public async Task<List<CustomerSearchResult>> Handle(SearchCustomerForSaleQuery query, CancellationToken cancellationToken)
    {
        var lowerSearch = query.SearchTerm.Trim().ToLowerInvariant();
        var customers = await dbContext.Customers
            .OrderBy(c => c.Name)
            .ToListAsync(cancellationToken);

        return customers
            .Where(c => c.Name.ToLower().Contains(lowerSearch) ||
                        (c.TaxId != null && c.TaxId.ToLower().Contains(lowerSearch)))
            .Select(c => new CustomerSearchResult(c.Id, c.Name, c.TaxId, c.CustomerType))
            .ToList();
    }
}
