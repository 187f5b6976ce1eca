using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Cashiers.Queries;
using JalteTia.Application.Sync;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Cashier accounts: list, add, edit (name, role, active) and a new PIN. Read-only while
/// ICashierWritePolicy says the back office owns the cashiers.
/// </summary>
public partial class CashiersSectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private int? _editingId;

    public string DisplayName => "Cashiers";

    public ObservableCollection<CashierDto> Cashiers { get; } = [];

    /// <summary>The roles the cashier validators accept.</summary>
    public ObservableCollection<CashierRole> AvailableRoles { get; } = [CashierRole.Cashier, CashierRole.Admin];

    [ObservableProperty] private bool _canWriteCashiers;
    [ObservableProperty] private string? _syncBannerMessage;
    [ObservableProperty] private string? _statusMessage;

    [ObservableProperty] private bool _isFormVisible;
    [ObservableProperty] private bool _isEditing;
    [ObservableProperty] private string _formName = string.Empty;
    [ObservableProperty] private string _formPin = string.Empty;
    [ObservableProperty] private string _formPinConfirm = string.Empty;
    [ObservableProperty] private CashierRole _formRole = CashierRole.Cashier;
    [ObservableProperty] private bool _formIsActive = true;
    [ObservableProperty] private string? _formError;

    public CashiersSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _ = LoadAsync();
    }

    public async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        CanWriteCashiers = await scope.ServiceProvider.GetRequiredService<ICashierWritePolicy>().CanWriteCashiersAsync();
        SyncBannerMessage = CanWriteCashiers
            ? null
            : "Sync is enabled: cashiers are managed in the back office and arrive with the next sync.";

        var cashiers = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new GetCashiersQuery());
        Cashiers.Clear();
        foreach (var cashier in cashiers)
            Cashiers.Add(cashier);
    }

    [RelayCommand]
    private void ShowAddForm()
    {
        if (!CanWriteCashiers) return;
        _editingId = null;
        IsEditing = false;
        FormName = string.Empty;
        FormRole = CashierRole.Cashier;
        FormIsActive = true;
        OpenForm();
    }

    [RelayCommand]
    private void ShowEditForm(CashierDto? cashier)
    {
        if (!CanWriteCashiers || cashier is null) return;
        _editingId = cashier.Id;
        IsEditing = true;
        FormName = cashier.Name;
        FormRole = cashier.Role;
        FormIsActive = cashier.IsActive;
        OpenForm();
    }

    private void OpenForm()
    {
        FormPin = string.Empty;
        FormPinConfirm = string.Empty;
        FormError = null;
        StatusMessage = null;
        IsFormVisible = true;
    }

    [RelayCommand]
    private void CancelForm() => IsFormVisible = false;

    [RelayCommand]
    private async Task SaveFormAsync()
    {
        if (!CanWriteCashiers) return;
        FormError = null;
        if (FormPin != FormPinConfirm)
        {
            FormError = "The PINs do not match";
            return;
        }

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            if (_editingId is not { } id)
            {
                await mediator.Send(new CreateCashierCommand(FormName.Trim(), FormPin, FormRole));
                StatusMessage = $"Cashier {FormName.Trim()} added";
            }
            else
            {
                // A blank PIN keeps the current one.
                if (!await mediator.Send(new UpdateCashierCommand(id, FormName.Trim(), FormRole, FormIsActive))
                    || (FormPin.Length > 0 && !await mediator.Send(new ChangeCashierPinCommand(id, FormPin))))
                {
                    FormError = "Cashier not found";
                    return;
                }
                StatusMessage = $"Cashier {FormName.Trim()} saved";
            }
        }
        catch (ValidationException ex)
        {
            FormError = ex.Errors.FirstOrDefault()?.ErrorMessage ?? ex.Message;
            return;
        }

        IsFormVisible = false;
        await LoadAsync();
    }
}
