using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Shifts.Queries;
using JalteTia.ViewModels.Dialogs;
using JalteTia.Views.Dialogs;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Charge to room from the sale screen (hotel issue): the cart is posted to an open stay's folio
/// (ChargeToRoomPickerDialog) instead of being paid, then the cart is cleared.
/// </summary>
public partial class PosProductGridPageViewModel
{
    /// <summary>Shown only where the hotel is on: Pro module "Hotel", Hotel.ModeEnabled and the hotel feature flag.</summary>
    [ObservableProperty] private bool _isChargeToRoomAvailable;

    private async Task<bool> IsChargeToRoomAllowedAsync() =>
        Domain.Constants.FeatureFlags.HotelFeatureEnabled
        && (await ShellViewModel.GetAvailablePagesAsync(_serviceProvider)).Any(p => p.Key == "hotel");

    /// <summary>The picker for the current cart, in the cashier's open shift.</summary>
    public async Task<ChargeToRoomPickerDialogViewModel> CreateChargeToRoomAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var shift = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new GetCurrentShiftQuery(_cashierId));
        return new ChargeToRoomPickerDialogViewModel(_serviceProvider, _cashierId, shift?.ShiftId ?? 0, 0, Total);
    }

    [RelayCommand]
    private async Task ChargeToRoom()
    {
        if (IsCartEmpty
            || Avalonia.Application.Current?.ApplicationLifetime
                is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
            return;
        var picker = await CreateChargeToRoomAsync();
        if (await new ChargeToRoomPickerDialog { DataContext = picker }.ShowDialog<bool?>(owner) == true)
        {
            StatusMessage = $"Charged to room {picker.SelectedStay?.RoomNumber}.";
            _cartService.ClearCart();
        }
    }
}
