/*
 * Carries the data for creating a customer as an immutable MediatR request, which is answered with
 * a CreateCustomerResponse.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Customers.Commands;

/// <summary>
/// Name, TaxId and CustomerType must always be supplied, while the nullable fields may be left
/// null.
/// </summary>
public record CreateCustomerCommand(
    string Name,
    string TaxId,
    string? BusinessId,
    CustomerType CustomerType,
    string? Address,
    string? City,
    string? Email,
    string? Phone,
    string? Notes
) : IRequest<CreateCustomerResponse>;
