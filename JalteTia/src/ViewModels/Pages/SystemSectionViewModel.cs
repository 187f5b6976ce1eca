/*
 * Edits system feature toggles and the hotel mode switch, loading them as "true"/"false" strings
 * when constructed and saving them back. Hotel mode is compared with the stored property kind, and
 * a derived property reports when the two disagree. Both save paths read the stored hotel flag
 * before writing it. Only a change from off to on, with the hotel feature flag set, seeds the
 * hotel catalog.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Settings.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

public partial class SystemSectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    public string DisplayName => "System";

    [ObservableProperty] private bool _trainingMode;
    [ObservableProperty] private bool _inventoryEnabled;
    [ObservableProperty] private bool _restaurantModeEnabled;
    [ObservableProperty] private bool _hotelModeEnabled;
    [ObservableProperty] private bool _hotelRateOverridesEnabled;
    [ObservableProperty] private string _storePropertyKind = string.Empty;
    [ObservableProperty] private string? _statusMessage;

    /// <summary>
    /// Reads a compile-time domain constant, so it never changes while the view model lives and
    /// needs no change notification.
    /// </summary>
    public bool ShowHotelModeOption => Domain.Constants.FeatureFlags.HotelFeatureEnabled;

    /// <summary>
    /// True when the hotel toggle disagrees with the property kind: kind "hotel" (any case) with
    /// the toggle off gives true != false, so true; an empty kind with the toggle off gives false.
    /// </summary>
    public bool IsHotelModeOverridingPropertyKind
    {
        get
        {
            var kindIsHotel = string.Equals(StorePropertyKind, "Hotel", StringComparison.OrdinalIgnoreCase);
            return HotelModeEnabled != kindIsHotel;
        }
    }

    public SystemSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // Loading is not awaited and has no catch, so a failure there surfaces only on the
        // discarded task and the properties keep their defaults.
        _ = LoadAsync();
    }

    /// <summary>
    /// The source generator notifies only HotelModeEnabled itself, so these hooks re-raise the
    /// computed property whenever either of its inputs changes.
    /// </summary>
    partial void OnHotelModeEnabledChanged(bool value) => OnPropertyChanged(nameof(IsHotelModeOverridingPropertyKind));

    partial void OnStorePropertyKindChanged(string value) => OnPropertyChanged(nameof(IsHotelModeOverridingPropertyKind));

    private async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

        TrainingMode = await settings.GetAsync("System.TrainingMode", "false") == "true";
        InventoryEnabled = await settings.GetAsync("Inventory.ManagementEnabled", "false") == "true";
        RestaurantModeEnabled = await settings.GetAsync("Restaurant.ModeEnabled", "false") == "true";
        HotelRateOverridesEnabled = await settings.GetAsync("Hotel.RateOverridesEnabled", "false") == "true";
        HotelModeEnabled = await settings.GetAsync("Hotel.ModeEnabled", "false") == "true";
        StorePropertyKind = await settings.GetAsync("Store.PropertyKind", string.Empty) ?? string.Empty;
    }

    [RelayCommand]
    private async Task ResetHotelModeToPropertyKindAsync()
    {
        var kindIsHotel = string.Equals(StorePropertyKind, "Hotel", StringComparison.OrdinalIgnoreCase);
        // Setting the property fires OnHotelModeEnabledChanged, so the UI updates before the save
        // finishes.
        HotelModeEnabled = kindIsHotel;

        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        // The old value must be read before SetAsync overwrites it, otherwise the off-to-on check
        // below could never see the transition.
        var wasHotelEnabled = await settings.GetAsync("Hotel.ModeEnabled", "false") == "true";
        // Writes through ISettingsService directly, not through the mediator as SaveAsync does,
        // and persists only this one key.
        await settings.SetAsync("Hotel.ModeEnabled", HotelModeEnabled.ToString().ToLowerInvariant());
        if (Domain.Constants.FeatureFlags.HotelFeatureEnabled && HotelModeEnabled && !wasHotelEnabled)
            await scope.ServiceProvider.GetRequiredService<IHotelCatalogSeeder>().SeedIfNeededAsync();
        OnPropertyChanged(nameof(IsHotelModeOverridingPropertyKind));
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        // Captured before any command is sent, for the same reason as in the reset command: after
        // the hotel save the stored value already matches the toggle.
        var wasHotelEnabled = await settings.GetAsync("Hotel.ModeEnabled", "false") == "true";

        await mediator.Send(new SaveSettingCommand("System.TrainingMode", TrainingMode.ToString().ToLowerInvariant()));
        await mediator.Send(new SaveSettingCommand("Inventory.ManagementEnabled", InventoryEnabled.ToString().ToLowerInvariant()));
        await mediator.Send(new SaveSettingCommand("Restaurant.ModeEnabled", RestaurantModeEnabled.ToString().ToLowerInvariant()));
        await mediator.Send(new SaveSettingCommand("Hotel.ModeEnabled", HotelModeEnabled.ToString().ToLowerInvariant()));
        await mediator.Send(new SaveSettingCommand("Hotel.RateOverridesEnabled", HotelRateOverridesEnabled.ToString().ToLowerInvariant()));

        if (Domain.Constants.FeatureFlags.HotelFeatureEnabled && HotelModeEnabled && !wasHotelEnabled)
        {
            await scope.ServiceProvider.GetRequiredService<IHotelCatalogSeeder>().SeedIfNeededAsync();
            // Fills the property kind with "Hotel" only when none is stored; an existing kind such
            // as "Retail" is left as is.
            var existingKind = await settings.GetAsync("Store.PropertyKind", string.Empty);
            if (string.IsNullOrEmpty(existingKind))
                await mediator.Send(new SaveSettingCommand("Store.PropertyKind", "Hotel"));
        }

        // As in the email section, an exception from any step skips this status, and settings sent
        // before it stay saved.
        StatusMessage = "Saved";
        OnPropertyChanged(nameof(IsHotelModeOverridingPropertyKind));
    }
}
