/*
 * MediatR requests for customers: an optionally filtered paged list, defaulting to page 1 of 50,
 * and a sale-lookup search.
 */
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Customers.Queries;

public record GetCustomersQuery(
    string? SearchTerm = null,
    CustomerType? CustomerType = null,
    int PageNumber = 1,
    int PageSize = 50) : IRequest<List<CustomerDto>>;

public record SearchCustomerForSaleQuery(string SearchTerm) : IRequest<List<CustomerSearchResult>>;
