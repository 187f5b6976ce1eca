/*
 * Keeps three company detail fields. Each is read from its own settings key when the object is
 * built and written back one setting per field by the save command. Loading starts in the
 * constructor and is not awaited, so the fields hold empty strings until the reads finish. Load
 * and save each create their own dependency injection scope and dispose it when done.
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

/// <summary>
/// Editable business information. Stored as settings (Branding.*) and read back
/// when the page is created.
/// </summary>
public partial class BrandingSectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    public string DisplayName => "Branding";

    [ObservableProperty] private string _companyName = string.Empty;
    [ObservableProperty] private string _companyAddress = string.Empty;
    [ObservableProperty] private string _companyTin = string.Empty;
    [ObservableProperty] private string? _statusMessage;

    public BrandingSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // The task is discarded so the constructor returns at once, and the bound properties
        // update as each read completes.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        // The ?? turns a null result from the settings service into an empty string, so the bound
        // text properties never hold null.
        CompanyName = (await settings.GetAsync("Branding.CompanyName", "")) ?? "";
        CompanyAddress = (await settings.GetAsync("Branding.CompanyAddress", "")) ?? "";
        CompanyTin = (await settings.GetAsync("Branding.CompanyTin", "")) ?? "";
    }

    /// <summary>
    /// The toolkit drops the Async suffix and generates a SaveCommand property for the view to
    /// bind.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        // The three sends run one after another, so if a later one throws, the earlier values stay
        // saved and StatusMessage is not set.
        await mediator.Send(new SaveSettingCommand("Branding.CompanyName", CompanyName));
        await mediator.Send(new SaveSettingCommand("Branding.CompanyAddress", CompanyAddress));
        await mediator.Send(new SaveSettingCommand("Branding.CompanyTin", CompanyTin));
        StatusMessage = "Saved";
    }
}
