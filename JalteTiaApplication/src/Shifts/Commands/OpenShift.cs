/*
 * Opens a cash shift for a cashier. The validator rejects a negative opening float or a cashier id
 * below 1. The handler then refuses if that cashier already has a shift in Open status. Otherwise
 * it saves a new open shift stamped with the current UTC time and writes an audit entry. The shift
 * id is read only after saving, so the audit record and the response carry the stored key.
 */
using MediatR;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Exceptions;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Shifts.Commands;

public record OpenShiftResponse(int ShiftId, DateTime OpenedAt);
public record OpenShiftCommand(int CashierId, decimal OpeningFloat) : IRequest<OpenShiftResponse>;

public class OpenShiftValidator : AbstractValidator<OpenShiftCommand>
{
    public OpenShiftValidator()
    {
        RuleFor(v => v.OpeningFloat).GreaterThanOrEqualTo(0).WithMessage("El fondo inicial no puede ser negativo.");
        RuleFor(v => v.CashierId).GreaterThan(0);
    }
}

public class OpenShiftHandler : IRequestHandler<OpenShiftCommand, OpenShiftResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IAuditLogger _auditLogger;

    public OpenShiftHandler(IJalteTiaDbContext dbContext, IAuditLogger auditLogger)
    {
        _dbContext = dbContext;
        _auditLogger = auditLogger;
    }

    public async Task<OpenShiftResponse> Handle(OpenShiftCommand command, CancellationToken cancellationToken)
    {
        // Validate if the cashier already has an open shift
        var hasOpenShift = await _dbContext.Shifts
            .AnyAsync(s => s.CashierId == command.CashierId && s.Status == ShiftStatus.Open, cancellationToken);
        
        if (hasOpenShift)
        {
            throw new FluentValidation.ValidationException("El cajero ya tiene un turno abierto.");
        }

        var shift = new Shift
        {
            CashierId = command.CashierId,
            Status = ShiftStatus.Open,
            OpenedAt = DateTime.UtcNow,
            OpeningFloat = command.OpeningFloat
        };

        _dbContext.Shifts.Add(shift);
        await _dbContext.SaveChangesAsync(cancellationToken);
        // The audit entry passes null as the prior state and the opening float as the new state.
        // It runs after the save, so a failed save writes no audit entry.
        await _auditLogger.LogAsync(command.CashierId, "ShiftOpened", "Shift", shift.Id.ToString(), null, new { OpeningFloat = shift.OpeningFloat }, $"Turno abierto con fondo inicial de ${command.OpeningFloat}");

        return new OpenShiftResponse(shift.Id, shift.OpenedAt);
    }
}
