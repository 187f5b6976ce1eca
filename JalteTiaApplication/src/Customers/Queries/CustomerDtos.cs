/*
 * Immutable positional records carry customer data out of queries: a full detail shape and a
 * smaller search-result shape.
 */
namespace JalteTia.Application.Customers.Queries;

public record CustomerDto(
    int Id,
    string Name,
    string TaxId,
    string BusinessId,
    JalteTia.Domain.Enums.CustomerType CustomerType,
    string Address,
    string City,
    string Email,
    string Phone,
    DateTime CreatedAt,
    string Notes);

/// <summary>
/// Keeps only identity, name, tax ID and type, leaving out address and contact fields.
/// </summary>
public record CustomerSearchResult(
    int Id,
    string Name,
    string TaxId,
    JalteTia.Domain.Enums.CustomerType CustomerType);
