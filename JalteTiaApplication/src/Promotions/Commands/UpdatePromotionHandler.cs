/*
 * Overwrites a promotion's fields and its whole set of conditions from an update command. It loads
 * the promotion with its conditions, replaces the scalar fields, deletes every existing condition
 * and adds new ones built from the command. All of these changes are saved together, and an
 * unknown id returns false.
 */
using MediatR;
using JalteTia.Domain.Entities;
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Promotions.Commands;

public class UpdatePromotionHandler : IRequestHandler<UpdatePromotionCommand, bool>
{
    private readonly IJalteTiaDbContext _dbContext;

    public UpdatePromotionHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<bool> Handle(UpdatePromotionCommand command, CancellationToken cancellationToken)
    {
        // Include loads the existing conditions so they are tracked and can be deleted below.
        var promo = await _dbContext.Promotions
            .Include(p => p.Conditions)
            .FirstOrDefaultAsync(p => p.Id == command.Id, cancellationToken);

        if (promo is null) return false;

        promo.Name = command.Name;
        promo.Type = command.Type;
        promo.DiscountType = command.DiscountType;
        promo.Value = command.Value;
        promo.ValidFrom = command.ValidFrom;
        promo.ValidTo = command.ValidTo;

        // Update Conditions
        _dbContext.PromotionConditions.RemoveRange(promo.Conditions);
        promo.Conditions.Clear();
        
        foreach (var cond in command.Conditions)
        {
            promo.Conditions.Add(cond.ToCondition());
        }

        await _dbContext.SaveChangesAsync(cancellationToken);
        return true;
    }
}
