/*
 * Result of creating a customer: its id and name, with IsDuplicate false unless set.
 */
namespace JalteTia.Application.Customers.Commands;

public record CreateCustomerResponse(int CustomerId, string Name, bool IsDuplicate = false);
