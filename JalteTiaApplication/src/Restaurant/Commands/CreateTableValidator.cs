/*
 * Checks table-creation commands: name non-empty and at most 50 characters; floor id, seats, width
 * and height above zero; positions and shape are not checked.
 */
using FluentValidation;

namespace JalteTia.Application.Restaurant.Commands;

public class CreateTableValidator : AbstractValidator<CreateTableCommand>
{
    public CreateTableValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(50);
        RuleFor(x => x.FloorId).GreaterThan(0);
        RuleFor(x => x.Seats).GreaterThan(0);
        RuleFor(x => x.Width).GreaterThan(0);
        RuleFor(x => x.Height).GreaterThan(0);
    }
}
