/*
 * Sets FluentValidation rules for creating a promotion: a name of at most 200 characters, a
 * non-negative value, an end date after the start date, and at least one condition.
 */
using FluentValidation;
using MediatR;
using JalteTia.Domain.Entities;
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Promotions.Commands;

public class CreatePromotionValidator : AbstractValidator<CreatePromotionCommand>
{
    public CreatePromotionValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Value).GreaterThanOrEqualTo(0);
        // A Value of 0 passes only when DiscountType is exactly "free" (a case-sensitive match);
        // any other type fails here.
        RuleFor(x => x.Value).GreaterThan(0).When(x => x.DiscountType != "free").WithMessage("El valor del descuento debe ser mayor a cero");
        RuleFor(x => x.ValidTo).GreaterThan(x => x.ValidFrom).WithMessage("La fecha de fin debe ser posterior a la fecha de inicio");
        RuleFor(x => x.Conditions).NotEmpty().WithMessage("La promoción debe tener al menos una condición");
    }
}
