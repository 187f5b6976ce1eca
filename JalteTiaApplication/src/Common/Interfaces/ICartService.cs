using JalteTia.Application.Common.Models;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Service managing the current in-progress cart state.
/// </summary>
public interface ICartService
{
    /// <summary>
    /// Event raised whenever the cart state changes.
    /// </summary>
    event EventHandler CartChanged;

    /// <summary>
    /// Gets the current cart state.
    /// </summary>
    CartState CurrentCart { get; }

    /// <summary>
    /// Initializes a new empty cart.
    /// </summary>
    void NewCart(int cashierId);

    /// <summary>
    /// Adds a product to the cart.
    /// </summary>
    void AddItem(Product product, decimal quantity = 1m);

    /// <summary>
    /// Adds a custom line item with an entered price.
    /// </summary>
    void AddOpenPriceItem(string name, decimal price, string taxLabel);

    /// <summary>
    /// Updates the quantity of a line item.
    /// </summary>
    void UpdateItemQuantity(int saleItemIndex, decimal newQuantity);

    /// <summary>
    /// Removes a line item from the cart.
    /// </summary>
    void RemoveItem(int saleItemIndex);

    /// <summary>
    /// Applies a discount to a specific line item.
    /// </summary>
    void ApplyLineDiscount(int saleItemIndex, DiscountType type, decimal value);

    /// <summary>
    /// Removes the discount from a specific line item.
    /// </summary>
    void RemoveLineDiscount(int saleItemIndex);

    /// <summary>
    /// Applies a cart-level discount.
    /// </summary>
    void ApplyCartDiscount(DiscountType type, decimal value);

    /// <summary>
    /// Removes the cart-level discount.
    /// </summary>
    void RemoveCartDiscount();

    /// <summary>
    /// Attaches a customer to the current cart.
    /// </summary>
    void AttachCustomer(int customerId, string customerName, string taxId);

    /// <summary>
    /// Sets the buyer directly by Tax ID without attaching a customer record.
    /// </summary>
    void SetDirectBuyerId(string taxId);

    /// <summary>
    /// Detaches the current customer from the cart.
    /// </summary>
    void DetachCustomer();

    /// <summary>
    /// Sets the applied promotions.
    /// </summary>
    void SetAppliedPromotions(List<AppliedPromotion> promotions);

    /// <summary>
    /// Dismisses an applied promotion.
    /// </summary>
    void DismissPromotion(int promotionId, int? managerCashierId);

    /// <summary>
    /// Clears the current cart.
    /// </summary>
    void ClearCart();

    /// <summary>
    /// Parks the current in-progress cart.
    /// </summary>
    Task<int> ParkCartAsync();

    /// <summary>
    /// Restores a previously parked sale into the active cart.
    /// </summary>
    Task RestoreCartAsync(int saleId);

    /// <summary>
    /// Gets all parked sales as summaries.
    /// </summary>
    Task<List<ParkedCartSummary>> GetParkedCartsAsync();

    /// <summary>
    /// Cancels a parked cart.
    /// </summary>
    Task CancelParkedCartAsync(int saleId);
}
