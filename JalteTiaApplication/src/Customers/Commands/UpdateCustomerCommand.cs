using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Customers.Commands;

/// <summary>
/// Replaces every editable field of customer Id; answers false when no customer has that Id.
/// </summary>
public record UpdateCustomerCommand(
    int Id,
    string Name,
    string? TaxId,
    string? BusinessId,
    CustomerType CustomerType,
    string? Address,
    string? City,
    string? Email,
    string? Phone,
    string? Notes
) : IRequest<bool>;
