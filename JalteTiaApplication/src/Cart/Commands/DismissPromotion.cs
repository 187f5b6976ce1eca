/*
 * Dismisses a promotion already applied to the current cart. It returns false when the promotion
 * isn't applied, or when it can't be dismissed without a PIN and no manager id was given;
 * otherwise it tells the cart service to dismiss it and returns true.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;

namespace JalteTia.Application.Cart.Commands;

public record DismissPromotionCommand(
    int PromotionId,
    int? ManagerCashierId = null) : IRequest<bool>;

public class DismissPromotionHandler : IRequestHandler<DismissPromotionCommand, bool>
{
    private readonly ICartService _cartService;

    public DismissPromotionHandler(ICartService cartService)
    {
        _cartService = cartService;
    }

    public Task<bool> Handle(
        DismissPromotionCommand command,
        CancellationToken cancellationToken)
    {
        // Find the promotion being dismissed
        var promotion = _cartService.CurrentCart.AppliedPromotions
            .FirstOrDefault(p => p.PromotionId == command.PromotionId);

        // A promotion that isn't among the applied ones gives false, and the cart is left
        // untouched.
        if (promotion == null)
            return Task.FromResult(false);

        // Check authorization: if promotion requires PIN, validate manager was provided
        if (!promotion.CanDismissWithoutPin)
        {
            // Promotion requires manager authorization
            if (!command.ManagerCashierId.HasValue)
            {
                // No manager provided - reject the dismissal
                return Task.FromResult(false);
            }
        }

        // The manager id is passed on as given, so it may be null for promotions that can be
        // dismissed without a PIN.
        _cartService.DismissPromotion(command.PromotionId, command.ManagerCashierId);
        return Task.FromResult(true);
    }
}
