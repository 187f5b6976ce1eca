/*
 * Holds one in-memory cart for a checkout session and changes it through item, discount, customer
 * and promotion operations, raising CartChanged after item, discount and whole-cart changes but
 * not after customer or promotion changes. Parking writes the cart to the database as a Pending
 * sale and then clears it. Restoring loads a Pending sale into a fresh cart and marks the sale
 * Draft. Listing and cancelling act on Pending sales only. Each database method opens its own DI
 * scope and resolves a new JalteTiaDbContext, so no context is kept between calls.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Infrastructure.Services;

public class CartService : ICartService
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// NewCart, ClearCart and RestoreCartAsync replace this object rather than emptying it, so a
    /// CartState read from CurrentCart before those calls no longer reflects the cart afterwards.
    /// </summary>
    private CartState _cart;

    public event EventHandler? CartChanged;

    public CartService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _cart = new CartState();
    }

    public CartState CurrentCart => _cart;

    private void RaiseCartChanged() => CartChanged?.Invoke(this, EventArgs.Empty);

    public void NewCart(int cashierId)
    {
        _cart = new CartState { CashierId = cashierId };
        RaiseCartChanged();
    }

    public void AddItem(Product product, decimal quantity = 1)
    {
        // Lines merge by product Id, so adding a product that is already in the cart raises that
        // line's quantity instead of adding a line. For example, adding the same product twice
        // with quantity 1 leaves one line with quantity 2.
        var existing = _cart.Items.FirstOrDefault(i => i.ProductId == product.Id);
        if (existing is not null)
        {
            existing.Quantity += quantity;
            RaiseCartChanged();
            return;
        }

        _cart.Items.Add(new CartItem
        {
            ProductId = product.Id,
            CategoryId = product.CategoryId,
            ProductName = product.Name,
            Barcode = product.Barcode,
            TaxLabel = product.TaxLabel,
            UnitPrice = product.UnitPrice,
            Quantity = quantity,
            StockTracked = product.StockTracked
        });
        RaiseCartChanged();
    }

    /// <summary>
    /// Always appends a new line with a null ProductId and no category, barcode or stock tracking,
    /// so two open-price items with the same name stay as separate lines.
    /// </summary>
    public void AddOpenPriceItem(string name, decimal price, string taxLabel)
    {
        _cart.Items.Add(new CartItem
        {
            ProductId = null,
            ProductName = name,
            UnitPrice = price,
            TaxLabel = taxLabel,
            Quantity = 1
        });
        RaiseCartChanged();
    }

    /// <summary>
    /// Indexes are positions in Items. An out-of-range index returns without raising CartChanged. A
    /// quantity of zero or less removes the line, which moves every later index down by one.
    /// </summary>
    public void UpdateItemQuantity(int saleItemIndex, decimal newQuantity)
    {
        if (saleItemIndex < 0 || saleItemIndex >= _cart.Items.Count) return;

        if (newQuantity <= 0)
        {
            _cart.Items.RemoveAt(saleItemIndex);
        }
        else
        {
            _cart.Items[saleItemIndex].Quantity = newQuantity;
        }
        RaiseCartChanged();
    }

    public void RemoveItem(int saleItemIndex)
    {
        if (saleItemIndex < 0 || saleItemIndex >= _cart.Items.Count) return;
        _cart.Items.RemoveAt(saleItemIndex);
        RaiseCartChanged();
    }

    /// <summary>
    /// Replaces any earlier line discount. The value is stored as given, and its meaning depends on
    /// the DiscountType.
    /// </summary>
    public void ApplyLineDiscount(int saleItemIndex, DiscountType type, decimal value)
    {
        if (saleItemIndex < 0 || saleItemIndex >= _cart.Items.Count) return;
        _cart.Items[saleItemIndex].DiscountType = type;
        _cart.Items[saleItemIndex].DiscountValue = value;
        RaiseCartChanged();
    }

    public void RemoveLineDiscount(int saleItemIndex)
    {
        if (saleItemIndex < 0 || saleItemIndex >= _cart.Items.Count) return;
        _cart.Items[saleItemIndex].DiscountType = null;
        _cart.Items[saleItemIndex].DiscountValue = null;
        RaiseCartChanged();
    }

    public void ApplyCartDiscount(DiscountType type, decimal value)
    {
        _cart.CartDiscountType = type;
        _cart.CartDiscountValue = value;
        RaiseCartChanged();
    }

    public void RemoveCartDiscount()
    {
        _cart.CartDiscountType = null;
        _cart.CartDiscountValue = null;
        RaiseCartChanged();
    }

    /// <summary>
    /// None of the three customer methods raises CartChanged, so listeners do not see these changes
    /// until the next item, discount or whole-cart change.
    /// </summary>
    public void AttachCustomer(int customerId, string customerName, string taxId)
    {
        _cart.CustomerId = customerId;
        _cart.CustomerName = customerName;
        _cart.BuyerId = taxId;
    }

    /// <summary>
    /// Keeps a buyer tax id with no linked customer record and drops any customer attached earlier.
    /// </summary>
    public void SetDirectBuyerId(string taxId)
    {
        _cart.CustomerId = null;
        _cart.CustomerName = null;
        _cart.BuyerId = taxId;
    }

    public void DetachCustomer()
    {
        _cart.CustomerId = null;
        _cart.CustomerName = null;
        _cart.BuyerId = null;
    }

    /// <summary>
    /// Dismissed ids are filtered out, so a later recalculation cannot bring back a promotion
    /// removed in this cart. The dismissed set belongs to the cart, so it resets with NewCart,
    /// ClearCart or a restore.
    /// </summary>
    public void SetAppliedPromotions(List<AppliedPromotion> promotions)
    {
        _cart.AppliedPromotions = promotions.Where(p => !_cart.DismissedPromotionIds.Contains(p.PromotionId)).ToList();
    }

    /// <summary>
    /// The id is recorded before the current list is filtered, so later SetAppliedPromotions calls
    /// also leave it out.
    /// </summary>
    public void DismissPromotion(int promotionId, int? managerCashierId)
    {
        _cart.DismissedPromotionIds.Add(promotionId);
        _cart.AppliedPromotions = _cart.AppliedPromotions.Where(p => p.PromotionId != promotionId).ToList();
    }

    /// <summary>
    /// Keeps only the cashier. Items, discounts, customer, dismissed promotions and any SaleId from
    /// a restore are all discarded.
    /// </summary>
    public void ClearCart()
    {
        var cashierId = _cart.CashierId;
        _cart = new CartState { CashierId = cashierId };
        RaiseCartChanged();
    }

    /// <summary>
    /// DiscountTotal takes only the cart-level discount amount. ClearCart runs only after
    /// SaveChangesAsync returns, so a failed save leaves the cart as it was. The returned Id is the
    /// one the save assigned.
    /// </summary>
    public async Task<int> ParkCartAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>();

        var sale = new Sale
        {
            CashierId = _cart.CashierId,
            CustomerId = _cart.CustomerId,
            Status = SaleStatus.Pending,
            Subtotal = _cart.Subtotal,
            DiscountTotal = _cart.CartDiscountAmount,
            Total = _cart.Total,
            CartDiscountType = _cart.CartDiscountType,
            CartDiscountValue = _cart.CartDiscountValue,
            CreatedAt = DateTime.UtcNow
        };

        // An index loop is used so that SortOrder records each line's position, which
        // RestoreCartAsync uses to rebuild the same order.
        for (int i = 0; i < _cart.Items.Count; i++)
        {
            var item = _cart.Items[i];
            sale.Items.Add(new SaleItem
            {
                ProductId = item.ProductId,
                ProductName = item.ProductName,
                Barcode = item.Barcode,
                TaxLabel = item.TaxLabel,
                UnitPrice = item.UnitPrice,
                Quantity = item.Quantity,
                DiscountType = item.DiscountType,
                DiscountValue = item.DiscountValue,
                LineTotal = item.LineTotal,
                StockTracked = item.StockTracked,
                SortOrder = i
            });
        }

        dbContext.Sales.Add(sale);
        await dbContext.SaveChangesAsync();
        ClearCart();
        return sale.Id;
    }

    /// <summary>
    /// Only a Pending sale is restored. An unknown or non-pending id returns without touching the
    /// current cart or raising the event. Otherwise the current cart is replaced, not merged.
    /// </summary>
    public async Task RestoreCartAsync(int saleId)
    {
        using var scope = _serviceProvider.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>();

        var sale = await dbContext.Sales.Include(s => s.Items.OrderBy(i => i.SortOrder))
            .FirstOrDefaultAsync(s => s.Id == saleId && s.Status == SaleStatus.Pending);
        if (sale is null) return;

        _cart = new CartState
        {
            SaleId = sale.Id,
            CashierId = sale.CashierId,
            CustomerId = sale.CustomerId,
            CartDiscountType = sale.CartDiscountType,
            CartDiscountValue = sale.CartDiscountValue
        };

        // The sale stores only CustomerId, so the name and tax id are looked up again. If the
        // customer is gone, they stay null while CustomerId is kept.
        if (sale.CustomerId.HasValue)
        {
            var customer = await dbContext.Customers.FirstOrDefaultAsync(c => c.Id == sale.CustomerId.Value);
            if (customer is not null)
            {
                _cart.CustomerName = customer.Name;
                _cart.BuyerId = customer.TaxId;
            }
        }

        foreach (var item in sale.Items)
        {
            // Category is not stored on sale items, so it is read back from the product with one
            // query per line. A product that no longer exists leaves it null.
            int? catId = null;
            if (item.ProductId.HasValue)
            {
                var prod = await dbContext.Products.FirstOrDefaultAsync(p => p.Id == item.ProductId.Value);
                catId = prod?.CategoryId;
            }

            _cart.Items.Add(new CartItem
            {
                ProductId = item.ProductId,
                CategoryId = catId,
                ProductName = item.ProductName,
                Barcode = item.Barcode,
                TaxLabel = item.TaxLabel,
                UnitPrice = item.UnitPrice,
                Quantity = item.Quantity,
                DiscountType = item.DiscountType,
                DiscountValue = item.DiscountValue,
                StockTracked = item.StockTracked
            });
        }

        // Draft status takes the sale out of GetParkedCartsAsync and stops it from being restored
        // or cancelled again.
        sale.Status = SaleStatus.Draft;
        await dbContext.SaveChangesAsync();
        RaiseCartChanged();
    }

    /// <summary>
    /// Newest first. The item count is summed in memory after ToListAsync and cast to int, so
    /// fractional quantities are truncated: 1.5 plus 2 gives 3.
    /// </summary>
    public async Task<List<ParkedCartSummary>> GetParkedCartsAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>();

        return (await dbContext.Sales
            .Include(s => s.Items)
            .Where(s => s.Status == SaleStatus.Pending)
            .OrderByDescending(s => s.CreatedAt)
            .ToListAsync())
            .Select(s => new ParkedCartSummary(s.Id, (int)s.Items.Sum(i => i.Quantity), s.Total, s.CreatedAt))
            .ToList();
    }

    /// <summary>
    /// A missing or non-pending id is ignored silently. The in-memory cart is not affected.
    /// </summary>
    public async Task CancelParkedCartAsync(int saleId)
    {
        using var scope = _serviceProvider.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>();

        var sale = await dbContext.Sales.FirstOrDefaultAsync(s => s.Id == saleId && s.Status == SaleStatus.Pending);
        if (sale is null) return;
        sale.Status = SaleStatus.Cancelled;
        await dbContext.SaveChangesAsync();
    }
}
