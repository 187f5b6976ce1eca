/*
 * Returns one page of customers sorted by name, optionally filtered by a case-insensitive
 * substring of name or tax ID and by customer type.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Customers.Queries;

public class GetCustomersHandler(IJalteTiaDbContext dbContext)
    : IRequestHandler<GetCustomersQuery, List<CustomerDto>>
{
    public async Task<List<CustomerDto>> Handle(GetCustomersQuery query, CancellationToken cancellationToken)
    {
        // Every customer is loaded and sorted in the database; search, type filtering and paging
        // then run in memory on that list.
        var customers = (await dbContext.Customers
            .OrderBy(c => c.Name)
            .ToListAsync(cancellationToken))
            .AsEnumerable();

        if (!string.IsNullOrWhiteSpace(query.SearchTerm))
        {
            var lowerSearch = query.SearchTerm.Trim().ToLowerInvariant();
            customers = customers.Where(c =>
                c.Name.ToLower().Contains(lowerSearch) ||
                (c.TaxId != null && c.TaxId.ToLower().Contains(lowerSearch)));
        }

        if (query.CustomerType.HasValue)
        {
            customers = customers.Where(c => c.CustomerType == query.CustomerType.Value);
        }

        // Pages count from 1: PageNumber 3 with PageSize 20 skips 40 filtered rows and returns the
        // next 20.
        return customers
            .Skip((query.PageNumber - 1) * query.PageSize)
            .Take(query.PageSize)
            .Select(c => new CustomerDto(
                c.Id, c.Name, c.TaxId, c.BusinessId, c.CustomerType,
                c.Address, c.City, c.Email, c.Phone, c.CreatedAt, c.Notes))
            .ToList();
    }
}
