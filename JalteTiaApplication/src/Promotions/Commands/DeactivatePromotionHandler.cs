/*
 * Deactivates a promotion by id by loading it, clearing its IsActive flag, saving, and then
 * writing an audit entry. When no promotion has that id, it returns false and nothing is saved or
 * logged.
 */
using MediatR;
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Promotions.Commands;

public class DeactivatePromotionHandler : IRequestHandler<DeactivatePromotionCommand, bool>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IAuditLogger _auditLogger;

    public DeactivatePromotionHandler(IJalteTiaDbContext dbContext, IAuditLogger auditLogger)
    {
        _dbContext = dbContext;
        _auditLogger = auditLogger;
    }

    public async Task<bool> Handle(DeactivatePromotionCommand command, CancellationToken cancellationToken)
    {
        var promotion = await _dbContext.Promotions.FirstOrDefaultAsync(p => p.Id == command.Id, cancellationToken);
        if (promotion is null) return false;

        promotion.IsActive = false;
        // Saving comes before the audit call, so the entry is written only once the change is
        // stored; if saving throws, nothing is logged.
        await _dbContext.SaveChangesAsync(cancellationToken);

        await _auditLogger.LogAsync(
                0, "Promotion", "Updated", promotion.Id.ToString(), null, null, promotion.Name);

        return true;
    }
}
