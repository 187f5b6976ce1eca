/*
 * Applies an edit to an existing customer. It loads the record by Id, overwrites every editable
 * field with the trimmed command values and saves. It returns false when no customer has that Id,
 * and true after saving.
 */
using JalteTia.Application.Common;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalteTia.Application.Customers.Commands
{
    /// <summary>
    /// Handler para actualizar un cliente existente
    /// </summary>
    public class UpdateCustomerHandler
        : IRequestHandler<UpdateCustomerCommand, bool>
    {
        private readonly IJalteTiaDbContext _dbContext;

        public UpdateCustomerHandler(IJalteTiaDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<bool> Handle(
            UpdateCustomerCommand command,
            CancellationToken cancellationToken)
        {
            var customer = await _dbContext.Customers
                .FirstOrDefaultAsync(c => c.Id == command.Id, cancellationToken);

            // A missing customer is reported as false rather than as an exception, and nothing is
            // saved.
            if (customer == null)
                return false;

            // Actualizar campos
            customer.Name = command.Name.Trim();
            // A blank or whitespace-only TaxId or BusinessId is stored as null rather than as an
            // empty string, so "  " becomes null.
            customer.TaxId = string.IsNullOrWhiteSpace(command.TaxId)
                ? null
                : command.TaxId.Trim();
            customer.BusinessId = string.IsNullOrWhiteSpace(command.BusinessId)
                ? null
                : command.BusinessId.Trim();
            customer.CustomerType = command.CustomerType;
            // The remaining optional fields keep null as null, but unlike TaxId and BusinessId, a
            // whitespace-only value becomes an empty string.
            customer.Address = command.Address?.Trim();
            customer.City = command.City?.Trim();
            customer.Email = command.Email?.Trim();
            customer.Phone = command.Phone?.Trim();
            customer.Notes = command.Notes?.Trim();

            await _dbContext.SaveChangesAsync(cancellationToken);

            return true;
        }
    }
}
