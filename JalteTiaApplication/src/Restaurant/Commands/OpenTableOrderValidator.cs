/*
 * Rejects an open-table-order command unless both its table id and cashier id are greater than
 * zero.
 */
using JalteTia.Application.Restaurant.Commands;
using FluentValidation;

namespace JalteTia.Application.Restaurant.Commands;

public class OpenTableOrderValidator : AbstractValidator<OpenTableOrderCommand>
{
    public OpenTableOrderValidator()
    {
        RuleFor(x => x.TableId).GreaterThan(0);
        RuleFor(x => x.CashierId).GreaterThan(0);
    }
}
