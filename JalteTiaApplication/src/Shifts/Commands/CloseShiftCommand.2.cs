/*
 * Defines the request to close a shift with the counted cash and optional notes, plus a validator
 * that checks the counted amount.
 */
using MediatR;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Exceptions;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Shifts.Commands;

public record CloseShiftCommand(int ShiftId, decimal CountedCash, string? Notes) : IRequest;

public class CloseShiftValidator : AbstractValidator<CloseShiftCommand>
{
    public CloseShiftValidator()
    {
        // Zero passes; only a negative count fails.
        RuleFor(v => v.CountedCash).GreaterThanOrEqualTo(0).WithMessage("El monto contado no puede ser negativo.");
    }
}
