using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Cashiers.Queries;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels;

/// <summary>
/// Cashier login by PIN (keypad or keyboard). A wrong PIN is refused with a message and the
/// login stays.
/// </summary>
public partial class LoginViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly Action<VerifyPinResponse> _onLoggedIn;

    [ObservableProperty]
    private string _pin = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    public LoginViewModel(IServiceProvider serviceProvider, Action<VerifyPinResponse> onLoggedIn)
    {
        _serviceProvider = serviceProvider;
        _onLoggedIn = onLoggedIn;
    }

    [RelayCommand]
    private void AppendDigit(string digit)
    {
        if (Pin.Length < 8)
            Pin += digit;
    }

    [RelayCommand]
    private void Clear() => Pin = string.Empty;

    [RelayCommand]
    private async Task LoginAsync()
    {
        if (IsBusy)
            return;
        if (string.IsNullOrWhiteSpace(Pin))
        {
            ErrorMessage = "Enter your PIN.";
            return;
        }

        IsBusy = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var cashier = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new VerifyPinQuery(Pin));
            Pin = string.Empty;
            if (cashier is null)
            {
                ErrorMessage = "Wrong PIN. Try again.";
                return;
            }

            ErrorMessage = null;
            _onLoggedIn(cashier);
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
