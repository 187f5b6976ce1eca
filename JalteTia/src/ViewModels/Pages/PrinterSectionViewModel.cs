/*
 * Configures one receipt printer: its connection type, address and paper width, each kept under
 * its own settings key. The constructor starts an unawaited load that reads the three keys,
 * falling back to Network, an empty address and "80". It pushes type and address into the
 * connection view model through Init. Saving sends one setting command per value. The test command
 * resolves the receipt printer service, sends it a fixed block of text and reports the outcome in
 * StatusMessage.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models.Receipts;
using JalteTia.Application.Settings.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

public partial class PrinterSectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    public string DisplayName => "Printer";

    public PrinterConnectionViewModel Connection { get; } = new();

    /// <summary>
    /// These are the width picker choices as strings. PaperWidth holds the selected string, and a
    /// stored value outside this list is still assigned as read.
    /// </summary>
    public ObservableCollection<string> PaperWidths { get; } = ["58", "80"];
    [ObservableProperty] private string _paperWidth = "80";
    [ObservableProperty] private string? _statusMessage;

    public PrinterSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

        // The default argument covers a missing key and ?? covers a null result, so Init is given
        // non-null strings.
        var type = await settings.GetAsync("Printer.ConnectionType", "Network") ?? "Network";
        var addr = await settings.GetAsync("Printer.Address", "") ?? "";
        Connection.Init(type, addr);

        PaperWidth = await settings.GetAsync("Printer.PaperWidth", "80") ?? "80";
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        await mediator.Send(new SaveSettingCommand("Printer.ConnectionType", Connection.ConnectionType));
        await mediator.Send(new SaveSettingCommand("Printer.Address", Connection.Address));
        await mediator.Send(new SaveSettingCommand("Printer.PaperWidth", PaperWidth));
        StatusMessage = "Saved";
    }

    [RelayCommand]
    private async Task TestPrint()
    {
        using var scope = _serviceProvider.CreateScope();
        var printer = scope.ServiceProvider.GetRequiredService<IReceiptPrinter>();
        // When the service reports it is unavailable, nothing is printed and only the status
        // message changes.
        if (!printer.IsAvailable) { StatusMessage = "Printer not available. Save settings first."; return; }

        // The text embeds the current local time as day/month/year with a 24-hour clock, plus the
        // address and type currently shown on the page, even if they have not been saved.
        var data = new ThermalReceiptData(
            "=================================\n" +
            "       PRINTER TEST\n" +
            $"=================================\n" +
            $"  Date: {DateTime.Now:dd/MM/yyyy HH:mm}\n" +
            $"  Address: {Connection.Address}\n" +
            $"  Type: {Connection.ConnectionType}\n" +
            $"=================================\n" +
            $"  If you can read this,\n" +
            $"  your printer is working!\n" +
            $"=================================",
            null, null, null, "", 80);
        // A false result shows the failure message, while an exception would leave the previous
        // status in place.
        var ok = await printer.PrintThermalAsync(data);
        StatusMessage = ok ? "Test print sent" : "Test print failed";
    }
}
