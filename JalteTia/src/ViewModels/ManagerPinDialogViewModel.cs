using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Cashiers.Queries;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels;

/// <summary>
/// Manager approval overlay (ManagerPinDialogView). <see cref="RequestPin"/> opens it; a PIN of an
/// active manager or admin (VerifyManagerPinQuery) closes it, records who approved and runs the
/// action. Cancel closes it without running the action.
/// </summary>
public partial class ManagerPinDialogViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private Action? _onApproved;

    [ObservableProperty] private bool _isOpen;
    [ObservableProperty] private string _pin = string.Empty;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isBusy;

    public ManagerPinDialogViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>Id of the manager whose PIN approved the last action.</summary>
    public int? LastVerifiedManagerCashierId { get; private set; }

    public string? LastVerifiedManagerName { get; private set; }

    public void RequestPin(Action onApproved)
    {
        _onApproved = onApproved;
        Pin = string.Empty;
        ErrorMessage = null;
        IsOpen = true;
    }

    [RelayCommand]
    private async Task VerifyAsync()
    {
        if (IsBusy)
            return;
        IsBusy = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var result = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new VerifyManagerPinQuery(Pin));
            Pin = string.Empty;
            if (!result.IsValid)
            {
                ErrorMessage = "This PIN is not a manager's PIN.";
                return;
            }

            LastVerifiedManagerCashierId = result.ManagerId;
            LastVerifiedManagerName = result.ManagerName;
            IsOpen = false;
            var action = _onApproved;
            _onApproved = null;
            action?.Invoke();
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

    [RelayCommand]
    private void Cancel()
    {
        _onApproved = null;
        Pin = string.Empty;
        ErrorMessage = null;
        IsOpen = false;
    }
}
