using System;
using System.Globalization;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Settings.Commands;
using JalteTia.Application.Setup.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Discount and cart rules, stored under the "BusinessRules.*" keys the sync bootstrap also writes.
/// </summary>
public partial class BusinessRulesSectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    public string DisplayName => "Business Rules";

    [ObservableProperty] private bool _discountStacking;
    [ObservableProperty] private bool _parkedCartCarryOver;
    [ObservableProperty] private string _managerDiscountThreshold = string.Empty;
    [ObservableProperty] private string? _statusMessage;

    public BusinessRulesSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        DiscountStacking = await settings.GetAsync(SettingsKeys.DiscountPolicyAllowStacking, "false") == "true";
        ParkedCartCarryOver = await settings.GetAsync(SettingsKeys.DiscountPolicyCarryOverParked, "false") == "true";
        ManagerDiscountThreshold = await settings.GetAsync(SettingsKeys.DiscountPolicyManagerThreshold, "") ?? "";
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        var threshold = ManagerDiscountThreshold.Trim();
        if (threshold.Length > 0 && !decimal.TryParse(threshold, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
        {
            StatusMessage = "The threshold must be a number, e.g. 10 or 12.5";
            return;
        }

        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        await mediator.Send(new SaveSettingCommand(SettingsKeys.DiscountPolicyAllowStacking, DiscountStacking ? "true" : "false"));
        await mediator.Send(new SaveSettingCommand(SettingsKeys.DiscountPolicyCarryOverParked, ParkedCartCarryOver ? "true" : "false"));
        await mediator.Send(new SaveSettingCommand(SettingsKeys.DiscountPolicyManagerThreshold, threshold));
        StatusMessage = "Saved";
    }
}
