/*
 * Records a cash movement against a shift. It looks up the approving cashier and rejects the
 * request unless that cashier is active and not of the plain cashier role. It then stores a new
 * movement stamped with the current UTC time, writes an audit entry and returns the new movement's
 * Id.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Shifts.Commands;

public class RecordCashMovementHandler : IRequestHandler<RecordCashMovementCommand, int>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IAuditLogger       _auditLogger;

    public RecordCashMovementHandler(IJalteTiaDbContext dbContext, IAuditLogger auditLogger)
    {
        _dbContext   = dbContext;
        _auditLogger = auditLogger;
    }

    public async Task<int> Handle(RecordCashMovementCommand command, CancellationToken cancellationToken)
    {
        // Role enforcement: only supervisor or manager may record movements.
        var approver = await _dbContext.Cashiers
            .FirstOrDefaultAsync(c => c.Id == command.ApprovedById && c.IsActive, cancellationToken);

        // A missing or inactive approver also fails here, since the query returns null in both
        // cases; any role other than Cashier passes.
        if (approver is null || approver.Role == CashierRole.Cashier)
        {
            throw new ValidationException("Only a supervisor or manager can record cash movements.");
        }

        var movement = new ShiftCashMovement
        {
            ShiftId      = command.ShiftId,
            Type         = command.Type,
            Amount       = command.Amount,
            Reason       = command.Reason,
            ApprovedById = command.ApprovedById,
            CreatedAt    = DateTime.UtcNow
        };

        _dbContext.ShiftCashMovements.Add(movement);
        // Saving before the audit call gives the movement its generated Id, and no audit entry is
        // written if the save fails.
        await _dbContext.SaveChangesAsync(cancellationToken);

        await _auditLogger.LogAsync(
            command.ApprovedById,
            "ShiftCashMovement",
            "ShiftCashMovement",
            command.ShiftId.ToString(),
            null,
            new { Type = command.Type.ToString(), command.Amount, command.Reason },
            $"{command.Type} de {command.Amount} soles: {command.Reason}");

        return movement.Id;
    }
}
