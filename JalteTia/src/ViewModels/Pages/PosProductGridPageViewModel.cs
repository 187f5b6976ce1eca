using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Cart.Commands;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Customers.Commands;
using JalteTia.Application.Customers.Queries;
using JalteTia.Application.Fiscalization.Commands;
using JalteTia.Application.Hardware.Commands;
using JalteTia.Application.Products.Queries;
using JalteTia.Application.Promotions;
using JalteTia.Application.Receipts.Commands;
using JalteTia.Application.Shifts.Queries;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Views.Dialogs;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using DismissPromotionRequest = JalteTia.Application.Cart.Commands.DismissPromotionCommand;
using QuickCreateCustomerRequest = JalteTia.Application.Customers.Commands.QuickCreateCustomerCommand;

namespace JalteTia.ViewModels.Pages;

/// <summary>A category pill of the sale screen.</summary>
public record PosCategoryItem(int Id, string CategoryName, int? ParentId);

/// <summary>A product card of the sale screen.</summary>
public record PosProductItem(ProductDto Product)
{
    public string ProductName => Product.Name;
    public decimal ProductUnitPrice => Product.UnitPrice;
    public string ProductTaxLabel => Product.TaxLabel;
}

/// <summary>A cart line as the cart template shows it; Index is its position in the cart.</summary>
public record CartLineItem(int Index, string ProductName, decimal Quantity, decimal UnitPrice, decimal LineTotal,
    string? DiscountText, string? LowStockWarning)
{
    public bool HasDiscount => DiscountText is not null;
}

/// <summary>A promotion the engine applied to the cart.</summary>
public record AppliedPromotionItem(int PromotionId, string PromotionName, decimal AppliedDiscountAmount, bool CanDismissWithoutPin);

/// <summary>
/// The POS sale screen: categories and products, the cart (ICartService) with promotions, line
/// discounts behind the manager PIN, the customer, parked carts, and the payment overlay that
/// fiscalizes the sale and opens the receipt.
/// </summary>
public partial class PosProductGridPageViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private readonly ICartService _cartService;
    private readonly IPromotionEngine _promotionEngine = new PromotionEngine();
    private List<CategoryDto> _allCategories = new();
    private List<Promotion> _activePromotions = new();
    private bool _discountStackingAllowed;
    private readonly Dictionary<int, ProductDto> _productsById = new();
    private readonly EventHandler _cartChangedHandler;

    public ObservableCollection<PosCategoryItem> Categories { get; } = new();
    public ObservableCollection<PosCategoryItem> SubCategories { get; } = new();
    public ObservableCollection<PosProductItem> Products { get; } = new();
    public ObservableCollection<CartLineItem> CartLines { get; } = new();
    public ObservableCollection<AppliedPromotionItem> AppliedPromotions { get; } = new();
    public ObservableCollection<CustomerSearchResult> CustomerResults { get; } = new();
    public ObservableCollection<ParkedCartSummary> ParkedCarts { get; } = new();
    public ObservableCollection<PaymentRowViewModel> PaymentRows { get; } = new();

    /// <summary>The manager approval overlay for discounts above the threshold and dismissals.</summary>
    public ManagerPinDialogViewModel ManagerPinDialog { get; }

    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private string _barcodeText = string.Empty;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private PosCategoryItem? _selectedCategory;

    [ObservableProperty] private decimal _subtotal;
    [ObservableProperty] private decimal _discountTotal;
    [ObservableProperty] private decimal _total;
    [ObservableProperty] private bool _isCartEmpty = true;

    [ObservableProperty] private string? _customerName;
    [ObservableProperty] private string _customerSearchText = string.Empty;
    [ObservableProperty] private string _quickTaxId = string.Empty;
    [ObservableProperty] private string _quickName = string.Empty;

    [ObservableProperty] private bool _isParkedCartsVisible;

    [ObservableProperty] private CartLineItem? _quantityLine;
    [ObservableProperty] private string _quantityText = string.Empty;
    [ObservableProperty] private CartLineItem? _discountLine;
    [ObservableProperty] private string _discountPercentText = string.Empty;

    [ObservableProperty] private bool _isPaymentVisible;
    [ObservableProperty] private decimal _paidTotal;
    [ObservableProperty] private decimal _remainingAmount;
    [ObservableProperty] private decimal _changeAmount;
    [ObservableProperty] private string? _paymentErrorMessage;
    [ObservableProperty] private bool _isFiscalizing;

    /// <summary>The last fiscalized sale, as the receipt dialog shows it.</summary>
    [ObservableProperty] private ReceiptDialogModel? _lastReceipt;

    public PosProductGridPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        _cartService = serviceProvider.GetRequiredService<ICartService>();
        ManagerPinDialog = serviceProvider.GetRequiredService<ManagerPinDialogViewModel>();
        _cartChangedHandler = (_, _) => OnCartChanged();
        _cartService.CartChanged += _cartChangedHandler;
        // A cart left by another cashier is not taken over; an own cart (e.g. after navigating
        // away) stays.
        if (_cartService.CurrentCart.CashierId != cashierId)
            _cartService.NewCart(cashierId);
        Loaded = LoadAsync();
    }

    /// <summary>Stops following the shared cart (the view calls it when the page is closed).</summary>
    public void Detach() => _cartService.CartChanged -= _cartChangedHandler;

    /// <summary>The first load (categories, products, promotions, parked carts).</summary>
    public Task Loaded { get; }

    private async Task LoadAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

            _allCategories = (await mediator.Send(new GetCategoriesQuery())).Where(c => c.IsActive).ToList();
            Categories.Clear();
            foreach (var category in _allCategories.Where(c => c.ParentId is null).OrderBy(c => c.SortOrder))
                Categories.Add(new PosCategoryItem(category.Id, category.Name, null));

            _activePromotions = await db.Promotions
                .Include(p => p.Conditions)
                .Where(p => p.IsActive && p.ValidFrom <= DateTime.Now && p.ValidTo >= DateTime.Now)
                .ToListAsync();
            _discountStackingAllowed = await settings.GetAsync(SettingsKeys.DiscountPolicyAllowStacking, "false") == "true";
            IsChargeToRoomAvailable = await IsChargeToRoomAllowedAsync();

            await LoadProductsAsync(null, null);
            await RefreshParkedCartsAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        OnCartChanged();
    }

    private async Task LoadProductsAsync(int? categoryId, string? searchTerm)
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var products = await mediator.Send(new GetProductsQuery(categoryId, searchTerm));
        Products.Clear();
        foreach (var product in products)
        {
            _productsById[product.Id] = product;
            Products.Add(new PosProductItem(product));
        }
    }

    // ── Categories and products ──────────────────────────────────────────

    [RelayCommand]
    private async Task SelectCategory(PosCategoryItem? category)
    {
        SelectedCategory = category;
        SubCategories.Clear();
        if (category is not null)
            foreach (var child in _allCategories.Where(c => c.ParentId == category.Id).OrderBy(c => c.SortOrder))
                SubCategories.Add(new PosCategoryItem(child.Id, child.Name, child.ParentId));
        await LoadProductsAsync(category?.Id, null);
    }

    [RelayCommand]
    private async Task SelectSubCategory(PosCategoryItem? category) => await LoadProductsAsync(category?.Id, null);

    [RelayCommand]
    private async Task Search()
    {
        SubCategories.Clear();
        SelectedCategory = null;
        await LoadProductsAsync(null, string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim());
    }

    [RelayCommand]
    private async Task ScanBarcode()
    {
        if (string.IsNullOrWhiteSpace(BarcodeText))
            return;
        var barcode = BarcodeText.Trim();
        BarcodeText = string.Empty;
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var product = await mediator.Send(new GetProductByBarcodeQuery(barcode));
        if (product is not null)
            _productsById[product.Id] = product;
        var result = await mediator.Send(new AddProductByBarcodeCommand(barcode));
        StatusMessage = result.Success ? $"Added {result.ProductName}" : $"No product with barcode {barcode}";
    }

    [RelayCommand]
    private void SelectProduct(PosProductItem? item)
    {
        if (item is null)
            return;
        var p = item.Product;
        _cartService.AddItem(new Product
        {
            Id = p.Id,
            Name = p.Name,
            Barcode = p.Barcode,
            TaxLabel = p.TaxLabel,
            UnitPrice = p.UnitPrice,
            Unit = p.Unit,
            CategoryId = p.CategoryId,
            StockTracked = p.StockTracked,
            CurrentStock = p.CurrentStock,
            MinStockLevel = p.MinStockLevel,
        });
    }

    // ── Cart lines ───────────────────────────────────────────────────────

    [RelayCommand]
    private void IncrementCartItem(CartLineItem? line)
    {
        if (line is not null)
            _cartService.UpdateItemQuantity(line.Index, line.Quantity + 1);
    }

    [RelayCommand]
    private void DecrementCartItem(CartLineItem? line)
    {
        if (line is not null)
            _cartService.UpdateItemQuantity(line.Index, line.Quantity - 1);
    }

    [RelayCommand]
    private void RemoveCartItem(CartLineItem? line)
    {
        if (line is not null)
            _cartService.RemoveItem(line.Index);
    }

    [RelayCommand]
    private void ShowQuantityDialog(CartLineItem? line)
    {
        QuantityLine = line;
        QuantityText = line?.Quantity.ToString("G", CultureInfo.CurrentCulture) ?? string.Empty;
    }

    [RelayCommand]
    private void ConfirmQuantity()
    {
        if (QuantityLine is null)
            return;
        if (!decimal.TryParse(QuantityText, NumberStyles.Number, CultureInfo.CurrentCulture, out var quantity) || quantity < 0)
        {
            ErrorMessage = "Enter a quantity.";
            return;
        }
        var index = QuantityLine.Index;
        QuantityLine = null;
        _cartService.UpdateItemQuantity(index, quantity);
    }

    [RelayCommand]
    private void CancelQuantity() => QuantityLine = null;

    [RelayCommand]
    private void RequestLineDiscount(CartLineItem? line)
    {
        DiscountLine = line;
        var item = line is null ? null : _cartService.CurrentCart.Items.ElementAtOrDefault(line.Index);
        DiscountPercentText = item?.DiscountType == DiscountType.Percentage && item.DiscountValue is { } v
            ? v.ToString("G", CultureInfo.CurrentCulture)
            : string.Empty;
    }

    /// <summary>
    /// Applies the percentage to the line. Above BusinessRules.ManagerDiscountThreshold (0: any
    /// discount) it waits for a manager PIN; without approval the line keeps no discount.
    /// </summary>
    [RelayCommand]
    private async Task ApplyLineDiscount()
    {
        if (DiscountLine is null)
            return;
        if (!decimal.TryParse(DiscountPercentText, NumberStyles.Number, CultureInfo.CurrentCulture, out var percent)
            || percent < 0 || percent > 100)
        {
            ErrorMessage = "Enter a discount between 0 and 100 %.";
            return;
        }

        var index = DiscountLine.Index;
        DiscountLine = null;
        if (percent == 0)
        {
            _cartService.RemoveLineDiscount(index);
            return;
        }

        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var thresholdText = await settings.GetAsync(SettingsKeys.DiscountPolicyManagerThreshold, "0");
        var threshold = decimal.TryParse(thresholdText, NumberStyles.Number, CultureInfo.InvariantCulture, out var t) ? t : 0m;

        if (threshold > 0 && percent <= threshold)
            _cartService.ApplyLineDiscount(index, DiscountType.Percentage, percent);
        else
            ManagerPinDialog.RequestPin(() => _cartService.ApplyLineDiscount(index, DiscountType.Percentage, percent));
    }

    [RelayCommand]
    private void CancelLineDiscount() => DiscountLine = null;

    /// <summary>Dismisses an applied promotion; one that needs approval waits for a manager PIN.</summary>
    [RelayCommand]
    private void DismissPromotion(AppliedPromotionItem? promotion)
    {
        if (promotion is null)
            return;
        if (promotion.CanDismissWithoutPin)
            _ = SendDismissAsync(promotion.PromotionId, null);
        else
            ManagerPinDialog.RequestPin(() =>
                _ = SendDismissAsync(promotion.PromotionId, ManagerPinDialog.LastVerifiedManagerCashierId));
    }

    /// <summary>Completes when the last dismissal has been sent (tests wait on it).</summary>
    public Task LastDismissal { get; private set; } = Task.CompletedTask;

    private Task SendDismissAsync(int promotionId, int? managerId)
    {
        LastDismissal = DismissAsync();
        return LastDismissal;

        async Task DismissAsync()
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            if (!await mediator.Send(new DismissPromotionRequest(promotionId, managerId)))
                ErrorMessage = "The promotion could not be dismissed.";
            RefreshCart();
        }
    }

    // ── Customer ─────────────────────────────────────────────────────────

    [RelayCommand]
    private async Task SearchCustomer()
    {
        CustomerResults.Clear();
        if (string.IsNullOrWhiteSpace(CustomerSearchText))
            return;
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        foreach (var customer in await mediator.Send(new SearchCustomerForSaleQuery(CustomerSearchText)))
            CustomerResults.Add(customer);
    }

    [RelayCommand]
    private void SelectCustomerFromSearch(CustomerSearchResult? customer)
    {
        if (customer is null)
            return;
        _cartService.AttachCustomer(customer.Id, customer.Name, customer.TaxId ?? string.Empty);
        CustomerResults.Clear();
        CustomerSearchText = string.Empty;
        RefreshCart();
    }

    [RelayCommand]
    private void ClearCustomer()
    {
        _cartService.DetachCustomer();
        RefreshCart();
    }

    [RelayCommand]
    private async Task CreateCustomerQuick()
    {
        ErrorMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var created = await mediator.Send(new QuickCreateCustomerRequest(QuickTaxId, QuickName));
            _cartService.AttachCustomer(created.CustomerId, created.Name, created.TaxId);
            QuickTaxId = string.Empty;
            QuickName = string.Empty;
            RefreshCart();
        }
        catch (ValidationException ex)
        {
            ErrorMessage = string.Join(" ", ex.Errors.Select(e => e.ErrorMessage));
        }
    }

    // ── Park / restore / cancel ──────────────────────────────────────────

    [RelayCommand]
    private async Task ParkCart()
    {
        if (_cartService.CurrentCart.Items.Count == 0)
            return;
        await _cartService.ParkCartAsync();
        await RefreshParkedCartsAsync();
        StatusMessage = "Cart parked";
    }

    [RelayCommand]
    private async Task ShowParkedCarts()
    {
        await RefreshParkedCartsAsync();
        IsParkedCartsVisible = true;
    }

    [RelayCommand]
    private void HideParkedCarts() => IsParkedCartsVisible = false;

    [RelayCommand]
    private async Task RestoreParkedCart(ParkedCartSummary? parked)
    {
        if (parked is null)
            return;
        // The cart in progress is parked first so restoring never loses it.
        if (_cartService.CurrentCart.Items.Count > 0)
            await _cartService.ParkCartAsync();
        await _cartService.RestoreCartAsync(parked.SaleId);
        await RefreshParkedCartsAsync();
        IsParkedCartsVisible = false;
        StatusMessage = null;
    }

    [RelayCommand]
    private async Task CancelParkedCart(ParkedCartSummary? parked)
    {
        if (parked is null)
            return;
        await _cartService.CancelParkedCartAsync(parked.SaleId);
        await RefreshParkedCartsAsync();
    }

    private async Task RefreshParkedCartsAsync()
    {
        ParkedCarts.Clear();
        foreach (var parked in await _cartService.GetParkedCartsAsync())
            ParkedCarts.Add(parked);
    }

    [RelayCommand]
    private void ClearCart() => _cartService.ClearCart();

    [RelayCommand]
    private async Task OpenCashDrawer()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var result = await mediator.Send(new KickCashDrawerCommand(_cashierId, "No sale"));
        StatusMessage = result.Success ? "Cash drawer opened" : result.ErrorMessage;
    }

    // ── Payment ──────────────────────────────────────────────────────────

    [RelayCommand]
    private void ShowPayment()
    {
        if (_cartService.CurrentCart.Items.Count == 0)
            return;
        PaymentErrorMessage = null;
        foreach (var row in PaymentRows)
            row.PropertyChanged -= OnPaymentRowChanged;
        PaymentRows.Clear();
        AddRow(new PaymentRowViewModel(PaymentRowViewModel.Methods[0], Total, isRemovable: false));
        IsPaymentVisible = true;
        UpdatePaymentTotals();
    }

    /// <summary>Sets the method of the fixed first row.</summary>
    [RelayCommand]
    private void SelectPrimaryMethod(PaymentMethodOption? method)
    {
        if (method is not null && PaymentRows.Count > 0)
            PaymentRows[0].SelectedMethod = method;
    }

    [RelayCommand]
    private void AddPaymentRow()
    {
        // A split row starts with what is still open, by card.
        AddRow(new PaymentRowViewModel(PaymentRowViewModel.Methods[1], RemainingAmount, isRemovable: true));
        UpdatePaymentTotals();
    }

    [RelayCommand]
    private void RemovePaymentRow(PaymentRowViewModel? row)
    {
        if (row is null || !row.IsRemovable)
            return;
        row.PropertyChanged -= OnPaymentRowChanged;
        PaymentRows.Remove(row);
        UpdatePaymentTotals();
    }

    [RelayCommand]
    private void CancelPayment()
    {
        IsPaymentVisible = false;
        ShowCartOnDisplay();
    }

    private void AddRow(PaymentRowViewModel row)
    {
        row.PropertyChanged += OnPaymentRowChanged;
        PaymentRows.Add(row);
    }

    private void OnPaymentRowChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => UpdatePaymentTotals();

    private void UpdatePaymentTotals()
    {
        PaidTotal = PaymentRows.Sum(r => r.Amount ?? 0m);
        RemainingAmount = Math.Max(0m, Total - PaidTotal);
        ChangeAmount = Math.Max(0m, PaidTotal - Total);
        var display = _serviceProvider.GetRequiredService<ICustomerDisplay>();
        if (IsPaymentVisible && display.IsEnabled)
            display.ShowPayment(Total, PaidTotal, ChangeAmount);
    }

    /// <summary>
    /// Fiscalizes the cart with the payment rows for the cashier's open shift, then prints and
    /// shows the receipt. Payments short of the total are refused here.
    /// </summary>
    [RelayCommand]
    private async Task Pay()
    {
        if (IsFiscalizing)
            return;
        PaymentErrorMessage = null;
        var payments = PaymentRows
            .Where(r => r.Amount > 0)
            .Select(r => new PaymentEntry(r.Method, r.Amount!.Value))
            .ToList();
        var paid = payments.Sum(p => p.Amount);
        if (paid < Total)
        {
            PaymentErrorMessage = $"Payments ({paid:N2}) are short of the total ({Total:N2}).";
            return;
        }

        IsFiscalizing = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

            var isTrainingMode = string.Equals(await settings.GetAsync("System.TrainingMode", "false"), "true",
                StringComparison.OrdinalIgnoreCase);
            var shift = await mediator.Send(new GetCurrentShiftQuery(_cashierId));
            var cashierName = await db.Cashiers.Where(c => c.Id == _cashierId).Select(c => c.Name).FirstOrDefaultAsync()
                ?? string.Empty;
            var cart = _cartService.CurrentCart;

            var result = await mediator.Send(new FiscalizeSaleCommand(
                CashierId: _cashierId,
                CashierName: cashierName,
                BuyerId: string.IsNullOrWhiteSpace(cart.BuyerId) ? null! : cart.BuyerId.Trim(),
                Payments: payments,
                IsTrainingMode: isTrainingMode,
                ShiftId: shift?.ShiftId,
                CustomerId: cart.CustomerId));

            if (!result.Success)
            {
                PaymentErrorMessage = result.ErrorMessage;
                return;
            }

            var invoiceId = await db.FiscalInvoices
                .Where(f => f.SaleId == result.SaleId)
                .OrderByDescending(f => f.CreatedAt)
                .Select(f => f.Id)
                .FirstOrDefaultAsync();

            IsPaymentVisible = false;
            StatusMessage = result.ChangeAmount > 0
                ? $"Sale {result.InvoiceNumber} done. Change: {result.ChangeAmount:N2}"
                : $"Sale {result.InvoiceNumber} done.";
            var display = _serviceProvider.GetRequiredService<ICustomerDisplay>();
            if (display.IsEnabled)
                display.ShowThankYou();

            // The thermal receipt prints as the sale completes; a failed print is shown and the sale stays done.
            var printed = await mediator.Send(new PrintReceiptCommand(invoiceId, ReceiptOutputType.ThermalOnly));
            if (!printed.Success)
                StatusMessage += $" Receipt not printed: {printed.ErrorMessage}";

            LastReceipt = new ReceiptDialogModel(
                isTrainingMode ? "Training sale" : "Sale complete",
                result.InvoiceNumber, result.TotalAmount, result.Journal, result.QRCodeBase64, invoiceId);
            await ShowReceiptAsync(LastReceipt);
        }
        catch (ValidationException ex)
        {
            PaymentErrorMessage = string.Join(" ", ex.Errors.Select(e => e.ErrorMessage).Distinct());
        }
        catch (Exception ex)
        {
            PaymentErrorMessage = ex.Message;
        }
        finally
        {
            IsFiscalizing = false;
        }
    }

    private async Task ShowReceiptAsync(ReceiptDialogModel model)
    {
        // Only under the desktop lifetime; headless tests read LastReceipt instead.
        if (Avalonia.Application.Current?.ApplicationLifetime
                is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
            await ReceiptDialog.ShowAsync(owner, model, _serviceProvider);
    }

    // ── Cart state ───────────────────────────────────────────────────────

    /// <summary>Re-applies the promotions to the changed cart, then redraws it.</summary>
    private void OnCartChanged()
    {
        var cart = _cartService.CurrentCart;
        // Without stacking, an operator's cart or line discount replaces the promotions.
        var hasExplicitDiscount = cart.CartDiscountType.HasValue || cart.Items.Any(i => i.DiscountType.HasValue);
        _cartService.SetAppliedPromotions(_activePromotions.Count == 0 || (!_discountStackingAllowed && hasExplicitDiscount)
            ? new List<AppliedPromotion>()
            : _promotionEngine.Evaluate(cart, _activePromotions));
        RefreshCart();
    }

    private void RefreshCart()
    {
        var cart = _cartService.CurrentCart;
        CartLines.Clear();
        for (var i = 0; i < cart.Items.Count; i++)
        {
            var item = cart.Items[i];
            string? discountText = item.DiscountType is null || item.DiscountValue is null
                ? null
                : item.DiscountType == DiscountType.Percentage
                    ? $"-{item.DiscountValue:G}%"
                    : $"-{item.DiscountValue:N2}";
            string? lowStock = null;
            if (item.StockTracked && item.ProductId is { } id && _productsById.TryGetValue(id, out var product)
                && item.Quantity > product.CurrentStock)
                lowStock = $"Only {product.CurrentStock:0.###} in stock";
            // Dividing by 1.000… drops the trailing zeros a restored quantity carries (1.0 -> 1).
            CartLines.Add(new CartLineItem(i, item.ProductName, item.Quantity / 1.000000000000000000000000000000000m,
                item.UnitPrice, item.LineTotal, discountText, lowStock));
        }

        AppliedPromotions.Clear();
        foreach (var promotion in cart.AppliedPromotions)
            AppliedPromotions.Add(new AppliedPromotionItem(promotion.PromotionId, promotion.PromotionName,
                promotion.DiscountAmount, promotion.CanDismissWithoutPin));

        Subtotal = cart.Subtotal;
        Total = cart.Total;
        DiscountTotal = Subtotal - Total;
        IsCartEmpty = cart.Items.Count == 0;
        CustomerName = cart.CustomerName ?? (string.IsNullOrEmpty(cart.BuyerId) ? null : cart.BuyerId);
        ShowCartOnDisplay();
    }

    private void ShowCartOnDisplay()
    {
        var display = _serviceProvider.GetRequiredService<ICustomerDisplay>();
        if (!display.IsEnabled)
            return;
        var cart = _cartService.CurrentCart;
        if (cart.Items.Count == 0)
            display.ShowIdle();
        else
            display.ShowCart(cart.Items.Select(i => new DisplayItem(i.ProductName, i.Quantity, i.LineTotal)).ToList(), cart.Total);
    }
}
