/*
 * Smaller MediatR request that creates a customer from only a tax id and business name.
 */
using MediatR;

namespace JalteTia.Application.Customers.Commands;

public record QuickCreateCustomerCommand(
    string TaxId,
    string BusinessName
) : IRequest<QuickCreateCustomerResponse>;
