using MediatR;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Application.Promotions.Commands;

/// <summary>
/// Stores a new active promotion with its conditions and answers its id.
/// </summary>
public class CreatePromotionHandler : IRequestHandler<CreatePromotionCommand, int>
{
    private readonly IJalteTiaDbContext _dbContext;

    public CreatePromotionHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<int> Handle(CreatePromotionCommand command, CancellationToken cancellationToken)
    {
        var promo = new Promotion
        {
            Name = command.Name,
            Type = command.Type,
            // The editor's text names a DiscountType member; "free" (buy X get Y) has none and is
            // stored as Percentage, which the engine does not read for that type.
            DiscountType = Enum.TryParse<DiscountType>(command.DiscountType, true, out var discountType)
                ? discountType
                : DiscountType.Percentage,
            Value = command.Value,
            ValidFrom = command.ValidFrom,
            ValidTo = command.ValidTo,
            IsActive = true
        };

        foreach (var cond in command.Conditions)
        {
            promo.Conditions.Add(cond.ToCondition());
        }

        _dbContext.Promotions.Add(promo);
        await _dbContext.SaveChangesAsync(cancellationToken);
        return promo.Id;
    }
}
