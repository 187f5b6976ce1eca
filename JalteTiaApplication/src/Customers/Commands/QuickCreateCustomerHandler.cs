/*
 * Creates a business customer from just a tax ID and a company name, and validates that input. The
 * handler trims both values, sets the creation time in UTC, saves the customer and returns its Id,
 * name and tax ID. The validator rejects an empty tax ID, a tax ID that is already registered, and
 * a name outside 2 to 200 characters. The handler does not run the validator itself.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Customers.Commands
{
	/// <summary>
	/// Handler para crear un cliente de forma rápida, durante la facturación
	/// </summary>
	public class QuickCreateCustomerHandler : IRequestHandler<QuickCreateCustomerCommand, QuickCreateCustomerResponse>
	{
		private readonly IJalteTiaDbContext _dbContext;

		public QuickCreateCustomerHandler(IJalteTiaDbContext dbContext)
		{
			_dbContext = dbContext;
		}

		public async Task<QuickCreateCustomerResponse> Handle(QuickCreateCustomerCommand command, CancellationToken cancellationToken)
		{
			var customer = new JalteTia.Domain.Entities.Customer
			{
				Name = command.BusinessName.Trim(),
				TaxId = command.TaxId.Trim(),
				CustomerType = CustomerType.Business, // Siempre Business
				CreatedAt = DateTime.UtcNow
			};


			_dbContext.Customers.Add(customer);
			await _dbContext.SaveChangesAsync(cancellationToken);

			// The Id is read after SaveChangesAsync, so a key generated by the database is already
			// filled in.
			return new QuickCreateCustomerResponse(customer.Id, customer.Name, customer.TaxId);
		}
	}

	/// <summary>
	/// Validador FluentValidation para QuickCreateCustomerCommand
	/// </summary>
	public class QuickCreateCustomerValidator : AbstractValidator<QuickCreateCustomerCommand>
	{
		public QuickCreateCustomerValidator(IJalteTiaDbContext dbContext)
		{
			RuleFor(x => x.TaxId)
				.NotEmpty().WithMessage("El NIT es requerido")
				.MustAsync(async (nit, cancellation) =>
				{
					// Compares against the trimmed input because the handler stores tax IDs
					// trimmed, so " 123 " and "123" count as the same customer.
					var exists = await dbContext.Customers
						.AnyAsync(c => c.TaxId == nit.Trim(), cancellation);
					return !exists;
				}).WithMessage("Ya existe un cliente con este NIT");

			RuleFor(x => x.BusinessName)
				.NotEmpty().WithMessage("El nombre de la empresa es requerido")
				.Length(2, 200).WithMessage("El nombre debe tener entre 2 y 200 caracteres");
		}
	}
}
