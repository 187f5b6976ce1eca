/*
 * Validates a promotion update request: a required name of at most 200 characters, an end date
 * after the start date, and at least one condition.
 */
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Promotions.Commands;

public class UpdatePromotionValidator : AbstractValidator<UpdatePromotionCommand>
{
    public UpdatePromotionValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Value).GreaterThanOrEqualTo(0);
        // Only item exclusions may carry a zero value; every other promotion type needs a value
        // above zero.
        RuleFor(x => x.Value).GreaterThan(0)
            .When(x => x.Type != PromotionType.ItemExclusion)
            .WithMessage("El valor debe ser mayor a 0 para este tipo de promoción.");
        RuleFor(x => x.ValidTo).GreaterThan(x => x.ValidFrom);
        RuleFor(x => x.Conditions).NotEmpty();
    }
}
