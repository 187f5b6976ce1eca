/*
 * Logs a cashier in by PIN. The stored hash of each active cashier is checked in load order until
 * one verifies. An AUTH_DESKTOP_LOGIN audit entry is then written for that cashier, and their id,
 * name and role are returned. If no hash verifies, the result is null.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Cashiers.Queries;

public record VerifyPinQuery(string Pin) : IRequest<VerifyPinResponse?>;

public record VerifyPinResponse(
    int CashierId,
    string CashierName,
    CashierRole Role
);

public class VerifyPinHandler : IRequestHandler<VerifyPinQuery, VerifyPinResponse?>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IPinHasher _pinHasher;
    private readonly IAuditLogger _auditLogger;

    public VerifyPinHandler(IJalteTiaDbContext dbContext, IPinHasher pinHasher, IAuditLogger auditLogger)
    {
        _dbContext = dbContext;
        _pinHasher = pinHasher;
        _auditLogger = auditLogger;
    }

    public async Task<VerifyPinResponse?> Handle(VerifyPinQuery query, CancellationToken cancellationToken)
    {
        var cashiers = await _dbContext.Cashiers
            .Where(c => c.IsActive)
            .ToListAsync(cancellationToken);

        foreach (var cashier in cashiers)
        {
            // Any role is accepted here. The first cashier whose hash verifies wins, so if two
            // active cashiers share a PIN, whichever was loaded first is logged in.
            if (_pinHasher.Verify(query.Pin, cashier.PinHash))
            {
                // The audit write is awaited before the response is built, so an exception from
                // LogAsync leaves the caller with no result. The cashier is both the actor and the
                // Cashier target, with detail such as "{Name} (Manager)".
                await _auditLogger.LogAsync(
                    cashier.Id,
                    "AUTH_DESKTOP_LOGIN",
                    "Cashier",
                    cashier.Id.ToString(),
                    null,
                    null,
                    $"{cashier.Name} ({cashier.Role})");

                return new VerifyPinResponse(cashier.Id, cashier.Name, cashier.Role);
            }
        }

        // A failed attempt returns null and writes no audit entry.
        return null;
    }
}
