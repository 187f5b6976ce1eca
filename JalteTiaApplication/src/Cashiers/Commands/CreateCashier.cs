/*
 * Creates an active cashier whose PIN is stored as a hash, saves it, writes a CashierCreated audit
 * entry and returns the new id, name and role.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Audit;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Cashiers.Commands;

public record CreateCashierCommand(string Name, string Pin, CashierRole Role) : IRequest<CreateCashierResponse>;

public record CreateCashierResponse(int Id, string Name, CashierRole Role);

public class CreateCashierHandler : IRequestHandler<CreateCashierCommand, CreateCashierResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IPinHasher _pinHasher;
    private readonly IAuditLogger _auditLogger;

    public CreateCashierHandler(IJalteTiaDbContext dbContext, IPinHasher pinHasher, IAuditLogger auditLogger)
    {
        _dbContext = dbContext;
        _pinHasher = pinHasher;
        _auditLogger = auditLogger;
    }

    public async Task<CreateCashierResponse> Handle(CreateCashierCommand command, CancellationToken cancellationToken)
    {
        // CreatedAt is taken in UTC when the handler runs, and every new cashier starts out
        // active.
        var cashier = new Cashier
        {
            Name = command.Name,
            PinHash = _pinHasher.Hash(command.Pin),
            Role = command.Role,
            IsActive = true,
            CreatedAt = DateTime.UtcNow
        };

        _dbContext.Cashiers.Add(cashier);
        // The save has to come first, because the audit entry and the response both read
        // cashier.Id, which the database assigns on insert. The audit's new value records only the
        // name and role, never the PIN or its hash.
        await _dbContext.SaveChangesAsync(cancellationToken);

        // Log audit event
        await _auditLogger.LogAsync(
            eventType: AuditEventType.CashierCreated.ToString(),
            details: "create-cashier",
            entityType: "CASHIER",
            entityId: cashier.Id.ToString(),
            cashierId: 0,
            newValue: new { Name = cashier.Name, Role = cashier.Role.ToString() });

        // If the audit call throws, the cashier is already saved but no response is returned.
        return new CreateCashierResponse(cashier.Id, cashier.Name, cashier.Role);
    }
}
