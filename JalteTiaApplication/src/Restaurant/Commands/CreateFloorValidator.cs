/*
 * Rejects floor-creation commands whose name is empty or over 100 characters, or whose sort order
 * is negative.
 */
using FluentValidation;

namespace JalteTia.Application.Restaurant.Commands;

public class CreateFloorValidator : AbstractValidator<CreateFloorCommand>
{
    public CreateFloorValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.SortOrder).GreaterThanOrEqualTo(0);
    }
}
