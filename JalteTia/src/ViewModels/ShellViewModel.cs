using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Cashiers.Queries;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels;

/// <summary>
/// A page of the navigation. <paramref name="Module"/> is the licence module it needs (null: none);
/// <paramref name="ModeSettingKey"/> names the setting that must be "true" for it to show.
/// </summary>
public record NavPage(string Key, string Title, string? Module, string? ModeSettingKey = null);

public partial class NavItemViewModel : ObservableObject
{
    public NavItemViewModel(NavPage page) => Page = page;

    public NavPage Page { get; }

    public string Title => Page.Title;

    [ObservableProperty]
    private bool _isSelected;
}

/// <summary>
/// The logged-in screen: a navigation with the pages the licence and the mode settings allow,
/// and the page that is open.
/// </summary>
public partial class ShellViewModel : ObservableObject
{
    /// <summary>Every page of the program, in navigation order.</summary>
    public static readonly IReadOnlyList<NavPage> AllPages =
    [
        new("pos", "POS sale", "Retail"),
        new("products", "Products", "Retail"),
        new("promotions", "Promotions", "Promotions"),
        new("inventory", "Inventory", "Inventory", SettingKeys.InventoryEnabled),
        new("customers", "Customers", "Customers"),
        new("advance", "Advance invoices", "Advance"),
        new("invoices", "Invoice history", "Retail"),
        new("reports", "Reports", "Reporting"),
        new("shift", "Shift", "Shifts"),
        new("shift-history", "Shift history", "Shifts"),
        new("restaurant", "Restaurant tables", "Restaurant", SettingKeys.RestaurantModeEnabled),
        new("hotel", "Hotel", "Hotel", SettingKeys.HotelModeEnabled),
        new("settings", "Settings", null),
    ];

    private readonly IServiceProvider _serviceProvider;
    private readonly Action _onLogout;

    [ObservableProperty]
    private ObservableObject? _currentPage;

    /// <summary>Shown over the pages once the back office blocks this device.</summary>
    [ObservableProperty]
    private string? _deviceBlockedMessage;

    private readonly IDeviceBlockedNotifier _blockedNotifier;

    public ShellViewModel(IServiceProvider serviceProvider, VerifyPinResponse cashier, Action onLogout)
    {
        _serviceProvider = serviceProvider;
        _onLogout = onLogout;
        CashierId = cashier.CashierId;
        CashierName = cashier.CashierName;
        CashierRole = cashier.Role.ToString();
        _blockedNotifier = serviceProvider.GetRequiredService<IDeviceBlockedNotifier>();
        _blockedNotifier.Blocked += OnDeviceBlocked;
        Loaded = LoadAsync();
    }

    /// <summary>Completes when the navigation is filled and its first page is open.</summary>
    public Task Loaded { get; }

    public int CashierId { get; }

    public string CashierName { get; }

    public string CashierRole { get; }

    public ObservableCollection<NavItemViewModel> NavItems { get; } = new();

    private async Task LoadAsync()
    {
        NavItems.Clear();
        foreach (var page in await GetAvailablePagesAsync(_serviceProvider))
            NavItems.Add(new NavItemViewModel(page));
        if (NavItems.Count > 0)
            Navigate(NavItems[0]);
    }

    /// <summary>
    /// The pages whose module the licence allows (IFeatureGate) and, for inventory, restaurant
    /// and hotel, whose mode setting is on.
    /// </summary>
    public static async Task<IReadOnlyList<NavPage>> GetAvailablePagesAsync(IServiceProvider serviceProvider)
    {
        using var scope = serviceProvider.CreateScope();
        var gate = scope.ServiceProvider.GetRequiredService<IFeatureGate>();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

        var pages = new List<NavPage>();
        foreach (var page in AllPages)
        {
            if (page.Module is not null && !gate.IsModuleAvailable(page.Module))
                continue;
            if (page.ModeSettingKey is not null
                && !(bool.TryParse(await settings.GetAsync(page.ModeSettingKey, "false"), out var on) && on))
                continue;
            pages.Add(page);
        }
        return pages;
    }

    [RelayCommand]
    private void Navigate(NavItemViewModel item)
    {
        foreach (var navItem in NavItems)
            navItem.IsSelected = navItem == item;
        CurrentPage = CreatePage(item.Page);
    }

    /// <summary>
    /// The one place pages are made. A page that is built adds its line here, e.g.
    /// "customers" => new CustomerManagementPageViewModel(_serviceProvider, CashierId),
    /// and its view is found by name (ViewLocator).
    /// </summary>
    private ObservableObject CreatePage(NavPage page) => page.Key switch
    {
        "pos" => new PosProductGridPageViewModel(_serviceProvider, CashierId),
        "shift" => new ShiftSummaryPageViewModel(_serviceProvider, CashierId),
        "shift-history" => new ShiftHistoryPageViewModel(_serviceProvider, CashierId),
        "products" => new ProductManagementPageViewModel(_serviceProvider, CashierId),
        "promotions" => new PromotionManagementPageViewModel(_serviceProvider, CashierId),
        "inventory" => new InventoryManagementPageViewModel(_serviceProvider, CashierId),
        "settings" => new SettingsViewModel(_serviceProvider, CashierId),
        "invoices" => new InvoiceHistoryPageViewModel(_serviceProvider, CashierId),
        "reports" => new ReportsPageViewModel(_serviceProvider, CashierId),
        "customers" => new CustomerManagementPageViewModel(_serviceProvider),
        "advance" => new AdvanceInvoicesPageViewModel(_serviceProvider, CashierId),
        "hotel" => new HotelPageViewModel(_serviceProvider, CashierId),
        "restaurant" => new RestaurantTablesPageViewModel(_serviceProvider, CashierId),
        _ => new PlaceholderPageViewModel(page.Title, "This page is not built yet."),
    };

    private void OnDeviceBlocked() => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        DeviceBlockedMessage = "This device was blocked by the back office: sync has stopped.");

    [RelayCommand]
    private void Logout()
    {
        _blockedNotifier.Blocked -= OnDeviceBlocked;
        CurrentPage = null;
        _onLogout();
    }
}
