namespace JalteTia.Application.Customers.Commands;

/// <summary>
/// The customer created during invoicing.
/// </summary>
public record QuickCreateCustomerResponse(int CustomerId, string Name, string TaxId);
