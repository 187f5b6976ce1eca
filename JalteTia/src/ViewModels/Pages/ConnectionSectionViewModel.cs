using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Cashiers.Queries;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sdc.Commands;
using JalteTia.Application.Sdc.Queries;
using JalteTia.Application.Settings.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Where the SDC fiscal device is reached ("Sdc.Host", "Sdc.Port") and how often its status is
/// polled ("Sdc.CheckIntervalSeconds"); tests the saved connection, the SDC PIN and a test invoice.
/// </summary>
public partial class ConnectionSectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;

    public string DisplayName => "Connection";

    [ObservableProperty] private string _sdcHost = "localhost";
    [ObservableProperty] private string _sdcPort = "8888";
    [ObservableProperty] private string _checkInterval = "10";
    [ObservableProperty] private string _sdcPin = string.Empty;
    [ObservableProperty] private string? _statusMessage;

    public ConnectionSectionViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        SdcHost = await settings.GetAsync(SettingKeys.SdcHost, "localhost") ?? "localhost";
        SdcPort = await settings.GetAsync(SettingKeys.SdcPort, "8888") ?? "8888";
        CheckInterval = await settings.GetAsync("Sdc.CheckIntervalSeconds", "10") ?? "10";
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        await mediator.Send(new SaveSettingCommand(SettingKeys.SdcHost, SdcHost.Trim()));
        await mediator.Send(new SaveSettingCommand(SettingKeys.SdcPort, SdcPort.Trim()));
        await mediator.Send(new SaveSettingCommand("Sdc.CheckIntervalSeconds", CheckInterval.Trim()));
        StatusMessage = "Saved";
    }

    /// <summary>Polls the device at the saved host and port once, then reports what the monitor saw.</summary>
    [RelayCommand]
    private async Task TestConnectionAsync()
    {
        StatusMessage = "Testing…";
        using var scope = _serviceProvider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ISdcStatusMonitor>().RefreshAsync();
        var status = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new GetSdcStatusQuery());
        StatusMessage = status.IsOnline
            ? $"SDC online — tax labels: {string.Join(", ", status.TaxLabels.Select(t => t.Label))}"
            : "SDC offline — check host, port and that the SDC is running";
    }

    [RelayCommand]
    private async Task VerifySdcPinAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var response = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new VerifySdcPinCommand(SdcPin));
            StatusMessage = $"SDC PIN: {response.Result}";
        }
        catch (ValidationException ex)
        {
            StatusMessage = ex.Errors.FirstOrDefault()?.ErrorMessage ?? ex.Message;
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private async Task FiscalizeTestInvoiceAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var cashiers = await mediator.Send(new GetCashiersQuery());
        var cashierName = cashiers.FirstOrDefault(c => c.Id == _cashierId)?.Name ?? string.Empty;
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var training = await settings.GetAsync("System.TrainingMode", "false") == "true";
        var response = await mediator.Send(new FiscalizeTestInvoiceCommand(Guid.NewGuid(), _cashierId, cashierName, training));
        StatusMessage = response.Success
            ? $"Test invoice signed: {response.InvoiceNumber}"
            : response.ErrorMessage ?? "Test invoice failed";
    }
}
