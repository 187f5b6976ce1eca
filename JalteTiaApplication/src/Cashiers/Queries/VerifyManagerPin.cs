/*
 * Checks a typed PIN against the stored hash of each active cashier and returns the name and id of
 * the first Manager or Admin whose hash verifies. If none verifies, it returns IsValid false with
 * both fields null.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Cashiers.Queries;

public record VerifyManagerPinQuery(string Pin) : IRequest<VerifyManagerPinResponse>;

public record VerifyManagerPinResponse(bool IsValid, string? ManagerName, int? ManagerId);

public class VerifyManagerPinHandler : IRequestHandler<VerifyManagerPinQuery, VerifyManagerPinResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IPinHasher _pinHasher;

    public VerifyManagerPinHandler(IJalteTiaDbContext dbContext, IPinHasher pinHasher)
    {
        _dbContext = dbContext;
        _pinHasher = pinHasher;
    }

    public async Task<VerifyManagerPinResponse> Handle(VerifyManagerPinQuery query, CancellationToken cancellationToken)
    {
        // Only the IsActive filter runs in the query. The PIN is compared afterwards, in memory,
        // by calling IPinHasher.Verify on each loaded hash.
        var cashiers = await _dbContext.Cashiers
            .Where(c => c.IsActive)
            .ToListAsync(cancellationToken);

        foreach (var cashier in cashiers)
        {
            // A matching PIN on a cashier without the Manager or Admin role does not end the loop.
            // The search goes on, so a later Manager or Admin with the same PIN can still be
            // accepted.
            if (_pinHasher.Verify(query.Pin, cashier.PinHash) && cashier.Role is CashierRole.Manager or CashierRole.Admin)
            {
                return new VerifyManagerPinResponse(true, cashier.Name, cashier.Id);
            }
        }

        return new VerifyManagerPinResponse(false, null, null);
    }
}
