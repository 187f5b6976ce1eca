using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Settings.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Deletes all data and rebuilds the empty database once the confirmation word is typed; the
/// program then returns to first-run setup.
/// </summary>
public partial class FactoryResetSectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    public string DisplayName => "Factory Reset";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanReset))]
    private string _confirmationText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanReset))]
    private bool _isResetting;

    [ObservableProperty] private string? _errorMessage;

    /// <summary>The phrase itself is checked by FactoryResetValidator.</summary>
    public bool CanReset => !IsResetting && !string.IsNullOrWhiteSpace(ConfirmationText);

    public FactoryResetSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    [RelayCommand]
    private async Task ResetAsync()
    {
        ErrorMessage = null;
        IsResetting = true;
        try
        {
            using (var scope = _serviceProvider.CreateScope())
                await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new FactoryResetCommand(ConfirmationText));
            ConfirmationText = string.Empty;
            // No cashier is left, so the main window shows first-run setup.
            await _serviceProvider.GetRequiredService<MainWindowViewModel>().ShowFirstRunOrLoginAsync();
        }
        catch (ValidationException ex)
        {
            ErrorMessage = ex.Errors.FirstOrDefault()?.ErrorMessage ?? ex.Message;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsResetting = false;
        }
    }
}
