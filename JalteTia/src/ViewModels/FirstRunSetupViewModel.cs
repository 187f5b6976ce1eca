using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Settings.Commands;
using JalteTia.Application.Setup.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels;

/// <summary>
/// First-run setup, shown while no admin exists (CheckFirstRunRequiredQuery): creates the first
/// admin and saves this terminal's settings (SDC host and port, receipt printer, modes, backup
/// folder). The defaults point the hosts at this machine.
/// </summary>
public partial class FirstRunSetupViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly Action _onCompleted;

    [ObservableProperty] private string _adminName = string.Empty;
    [ObservableProperty] private string _adminPin = string.Empty;
    [ObservableProperty] private string _adminPinConfirm = string.Empty;
    [ObservableProperty] private string _sdcHost = "127.0.0.1";
    [ObservableProperty] private string _sdcPort = "8888";
    [ObservableProperty] private string _printerAddress = "127.0.0.1:9100";
    [ObservableProperty] private string _backupPath;
    [ObservableProperty] private bool _inventoryEnabled;
    [ObservableProperty] private bool _restaurantModeEnabled;
    [ObservableProperty] private bool _hotelModeEnabled;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isBusy;

    public FirstRunSetupViewModel(IServiceProvider serviceProvider, Action onCompleted)
    {
        _serviceProvider = serviceProvider;
        _onCompleted = onCompleted;
        _backupPath = Path.Combine(
            serviceProvider.GetRequiredService<IAppDataPathProvider>().GetAppDataDir(), "backups");
    }

    [RelayCommand]
    private async Task FinishAsync()
    {
        if (IsBusy)
            return;
        if (AdminPin != AdminPinConfirm)
        {
            ErrorMessage = "The two PINs differ.";
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            // Terminal settings first: they can be saved again, the admin only once.
            await mediator.Send(new SavePerTerminalSetupCommand(
                SdcPort.Trim(), HotelModeEnabled, RestaurantModeEnabled, InventoryEnabled, BackupPath.Trim()));
            await mediator.Send(new SaveSettingCommand(SettingKeys.SdcHost, SdcHost.Trim()));
            if (!string.IsNullOrWhiteSpace(PrinterAddress))
            {
                await mediator.Send(new SaveSettingCommand("Printer.ConnectionType", "Network"));
                await mediator.Send(new SaveSettingCommand("Printer.Address", PrinterAddress.Trim()));
            }

            await mediator.Send(new CreateInitialAdminCommand(AdminName.Trim(), AdminPin));
            _onCompleted();
        }
        catch (ValidationException ex)
        {
            ErrorMessage = string.Join(Environment.NewLine, ex.Errors.Select(e => e.ErrorMessage).Distinct());
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
