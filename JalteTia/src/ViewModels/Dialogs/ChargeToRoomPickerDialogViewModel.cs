using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Hotel.Folio.Commands;
using JalteTia.Application.Hotel.Stays.Queries;
using JalteTia.Application.Promotions;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>
/// Backs the Charge-to-Room dialog on the POS cart. Loads the open stays
/// on open and filters them by the search box. The host VM pushes cart
/// context through the constructor; the dialog stays focused on one
/// concern (pick a target stay).
/// Submission dispatches <see cref="PostRoomServiceToFolioCommand"/> with
/// the picked folio id + the current cart lines, then returns <c>true</c>
/// so the host can clear the cart and close the overlay.
/// </summary>
public partial class ChargeToRoomPickerDialogViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private readonly int _shiftId;
    private readonly int _orderId;
    private bool _discountStackingAllowed;

    /// <summary>Open stays after the last reload + live filter, bound to the list.</summary>
    public ObservableCollection<OpenStayListItem> Stays { get; } = new();

    [ObservableProperty] private OpenStayListItem? _selectedStay;
    /// <summary>Free-text filter bound to the search box above the list.</summary>
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isSubmitting;
    [ObservableProperty] private decimal _cartTotal;

    /// <summary>Unfiltered source list so the search box can filter without a refetch.</summary>
    private List<OpenStayListItem> _allStays = new();

    /// <summary>
    /// In-process promotion engine used to evaluate active promotions
    /// against the current cart on dialog open. The results are written
    /// to <see cref="ICartService.CurrentCart"/> directly and
    /// <see cref="CartTotal"/> is refreshed for the footer.
    /// </summary>
    private readonly IPromotionEngine _promotionEngine = new PromotionEngine();
    private List<Promotion> _activePromotions = new();
    /// <summary>
    /// Product → category lookup. Cart lines carry ProductId but
    /// the engine matches Category-scoped promotions against
    /// <see cref="CartItem.CategoryId"/>, which may be null. Loaded once
    /// on dialog open and used to populate CategoryId before evaluation.
    /// </summary>
    private Dictionary<int, int?> _productCategoryMap = new();

    public ChargeToRoomPickerDialogViewModel(
        IServiceProvider serviceProvider,
        int cashierId,
        int shiftId,
        int orderId,
        decimal cartTotal)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        _shiftId = shiftId;
        _orderId = orderId;
        CartTotal = cartTotal;
        // Not awaited, so the constructor returns before stays and promotions load. Both steps
        // catch their own errors into ErrorMessage.
        _ = ShowAsync();
    }

    private async Task ShowAsync()
    {
        // Stays load first. A failure there is caught inside ReloadStaysAsync, so promotion
        // loading still runs.
        await ReloadStaysAsync();

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

            // The validity window is checked against local time once, at dialog open.
            _activePromotions = await db.Promotions
                .Include(p => p.Conditions)
                .Where(p => p.IsActive && p.ValidFrom <= DateTime.Now && p.ValidTo >= DateTime.Now)
                .ToListAsync();

            // Discount stacking defaults to off. When off, implicit
            // promotion discounts are not applied on top of an explicit
            // operator-added cart or item discount.
            var discountStackingValue = await settings.GetAsync("BusinessRules.DiscountStacking", "false");
            // Only the exact lowercase "true" turns stacking on. Any other stored value, including
            // "True", leaves it off.
            _discountStackingAllowed = discountStackingValue == "true";

            // Pre-load product → category map so the engine matches
            // Category-scoped promotions against cart lines (whose
            // CategoryId is null until set). Restricted to active
            // products to keep the read bounded.
            _productCategoryMap = await db.Products
                .Where(p => p.IsActive)
                .ToDictionaryAsync(p => p.Id, p => p.CategoryId);

            // Runs only if all three loads succeed. Otherwise CartTotal keeps the figure the host
            // passed in.
            EvaluateCartPromotions();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Re-runs the open-stays query and rebuilds <see cref="Stays"/>,
    /// applying the current <see cref="SearchText"/> filter.
    /// </summary>
    private async Task ReloadStaysAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var stays = await mediator.Send(new GetOpenStaysQuery());
            _allStays = stays.ToList();
            ApplyFilter();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    partial void OnSearchTextChanged(string value) => ApplyFilter();

    private void ApplyFilter()
    {
        Stays.Clear();
        // An empty or whitespace query shows every stay. Otherwise a case-insensitive substring
        // match on room number or guest name keeps the stay.
        var filtered = string.IsNullOrWhiteSpace(SearchText)
            ? _allStays
            : _allStays.Where(s =>
                s.RoomNumber.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                s.CustomerName.Contains(SearchText, StringComparison.OrdinalIgnoreCase));
        foreach (var s in filtered) Stays.Add(s);
    }

    /// <summary>
    /// Applies matching promotions to the shared cart. Only the discount
    /// fields are needed here for the dialog's display total.
    /// </summary>
    private void EvaluateCartPromotions()
    {
        var cartService = _serviceProvider.GetRequiredService<ICartService>();
        var cart = cartService.CurrentCart;

        // Back-fill CategoryId on any cart line that arrived
        // here without one, before handing lines to the engine.
        foreach (var item in cart.Items)
        {
            // Only lines with no CategoryId and a known product are filled. Products missing from
            // the map, such as inactive ones, keep a null category.
            if (!item.CategoryId.HasValue && item.ProductId.HasValue
                && _productCategoryMap.TryGetValue(item.ProductId.Value, out var categoryId))
            {
                item.CategoryId = categoryId;
            }
        }

        if (_activePromotions.Count == 0)
        {
            // Clears promotions applied by an earlier evaluation, so none linger when no promotion
            // is active.
            cartService.SetAppliedPromotions(new List<AppliedPromotion>());
            CartTotal = cart.Total;
            return;
        }

        // Discount stacking off → when an explicit operator-added
        // discount (cart or item level) is present, skip the engine
        // and clear the implicit promotion discounts so only one
        // discount applies. Without an explicit discount the engine
        // evaluates normally.
        if (!_discountStackingAllowed)
        {
            // A cart-level discount type, or a discount type on any single line, counts as
            // explicit.
            bool cartHasExplicitDiscount = cart.CartDiscountType.HasValue
                || cart.Items.Any(i => i.DiscountType.HasValue);
            if (cartHasExplicitDiscount)
            {
                cartService.SetAppliedPromotions(new List<AppliedPromotion>());
                CartTotal = cart.Total;
                return;
            }
        }

        var applied = _promotionEngine.Evaluate(cart, _activePromotions);
        cartService.SetAppliedPromotions(applied);
        CartTotal = cart.Total;
    }

    /// <summary>
    /// Picks the cart up at submit time so any additions the host
    /// makes to the shared <see cref="ICartService"/> between
    /// dialog-open and the confirm-pick round-trip are captured.
    /// The dialog's CartTotal display label may briefly differ but
    /// the folio post stays accurate.
    ///
    /// Distributes <see cref="ICartService.CurrentCart"/>'s applied
    /// promotions back to each cart line as a per-line discount,
    /// then dispatches <see cref="PostRoomServiceToFolioCommand"/>
    /// against the picked folio. Returns <c>true</c> on success so
    /// the host can close the overlay + clear the cart; otherwise
    /// stores the error message in <see cref="ErrorMessage"/> for
    /// inline display.
    /// </summary>
    public async Task<bool> SubmitAsync()
    {
        ErrorMessage = null;

        if (SelectedStay is null)
        {
            ErrorMessage = "Pick a room first.";
            return false;
        }

        IsSubmitting = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var cartService = scope.ServiceProvider.GetRequiredService<ICartService>();
            // Lines are built from the cart as it is at submit time. An empty cart yields no lines
            // and is caught just below.
            var lines = DistributePromotionsToLines(cartService.CurrentCart);
            if (lines.Count == 0)
            {
                ErrorMessage = "Cart is empty.";
                return false;
            }

            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new PostRoomServiceToFolioCommand(
                FolioId: SelectedStay.FolioId,
                Lines: lines,
                SourceOrderId: _orderId,
                CashierId: _cashierId,
                ShiftId: _shiftId));
            return true;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            return false;
        }
        finally
        {
            IsSubmitting = false;
        }
    }

    /// <summary>
    /// Folds item-scoped <see cref="AppliedPromotion"/> amounts back
    /// onto their cart lines as a per-line discount, and any
    /// cart-scoped discount (including implicit cart-scoped
    /// promotions whose <see cref="AppliedPromotion.AffectedItemIndex"/>
    /// is null) as a proportional reduction across every line's
    /// total. Quantity stays whole. The reduction is encoded as
    /// a lower UnitPrice over the same Quantity, so the line total
    /// (UnitPrice × Quantity) lands on the discounted figure.
    /// Implicit cart-scoped promotions must reach the guest folio —
    /// gating them on <c>cart.CartDiscountType.HasValue</c> would
    /// silently swallow them whenever no manual cart-discount was active.
    /// </summary>
    internal static IReadOnlyList<RoomServiceLine> DistributePromotionsToLines(CartState cart)
    {
        // Keyed by cart line index. Several promotions on the same line add together.
        var itemDiscounts = new Dictionary<int, decimal>();
        // Seed with the explicit operator-driven cart discount; the
        // engine's cart-scoped output is added below as part of
        // the same loop, so manual + promotion-driven cart
        // discounts sum into a single bucket — otherwise an
        // operator-set cart discount and an active cart-scoped
        // promotion would silently overwrite each other.
        decimal cartDiscountTotal = cart.CartDiscountAmount;

        foreach (var applied in cart.AppliedPromotions)
        {
            // A promotion with a line index reduces that line only. One with no index joins the
            // cart-wide pool.
            if (applied.AffectedItemIndex is int idx)
                itemDiscounts[idx] = itemDiscounts.GetValueOrDefault(idx) + applied.DiscountAmount;
            else
                cartDiscountTotal += applied.DiscountAmount;
        }

        var lineMetadata = new List<(int Index, decimal LineTotal)>();
        for (int i = 0; i < cart.Items.Count; i++)
        {
            var item = cart.Items[i];
            var lineTotal = item.LineTotal;
            // Discounts whose index matches no cart line are never applied.
            if (itemDiscounts.TryGetValue(i, out var d))
                lineTotal -= d;
            lineMetadata.Add((i, lineTotal));
        }

        decimal subtotalAfterItemDiscounts = lineMetadata.Sum(x => x.LineTotal);
        var result = new List<RoomServiceLine>();
        foreach (var (idx, lineTotalAfterItem) in lineMetadata)
        {
            var item = cart.Items[idx];
            // Cart discount is split in proportion to each line's share. For example, lines of 60
            // and 40 with a cart discount of 10 get 6 and 4, giving 54 and 36. A subtotal of zero
            // or less spreads nothing.
            decimal distributedCart = subtotalAfterItemDiscounts > 0m
                ? (lineTotalAfterItem / subtotalAfterItemDiscounts) * cartDiscountTotal
                : 0m;
            // Clamped so a discount larger than the line never produces a negative price.
            var lineTotalAfter = Math.Max(0m, lineTotalAfterItem - distributedCart);
            // Rounding to cents can leave the line a few cents off. For example, 10 over quantity
            // 3 gives 3.33, and 3.33 × 3 is 9.99. A zero or negative quantity keeps the original
            // unit price instead of dividing by it.
            var unitPrice = item.Quantity > 0m
                ? Math.Round(lineTotalAfter / item.Quantity, 2)
                : item.UnitPrice;
            result.Add(new RoomServiceLine(
                ProductId: item.ProductId,
                Description: item.ProductName,
                UnitPrice: unitPrice,
                Quantity: item.Quantity,
                TaxLabel: item.TaxLabel));
        }
        return result;
    }
}
