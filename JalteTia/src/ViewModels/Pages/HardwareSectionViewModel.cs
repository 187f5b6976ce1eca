/*
 * Backs the hardware settings page: the constructor fills the monitor list from the desktop main
 * window's screens and starts loading four hardware settings without awaiting the load. Save sends
 * each value back as its own save-setting request through the mediator and then restarts the
 * customer display. Other commands reopen the display or send a test kick to the cash drawer.
 * Every operation resolves its services from a fresh DI scope that is disposed when it finishes,
 * and reports its outcome through StatusMessage.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Hardware.Commands;
using JalteTia.Application.Settings.Commands;
using JalteTia.Hardware;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Hardware settings section. Values are loaded from the settings service and persisted through settings commands on save.
/// </summary>
public partial class HardwareSectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    public string DisplayName => "Hardware";
    private bool _isLoading;
    /// <summary>
    /// Set only after every setting was read without an exception; SaveAsync refuses to write while
    /// it is false, so a failed load cannot overwrite stored values with the defaults below.
    /// </summary>
    private bool _loaded;

    [ObservableProperty] private string _cashDrawerMode = "Disabled";
    [ObservableProperty] private string _cashDrawerSerialPort = string.Empty;
    [ObservableProperty] private bool _customerDisplayEnabled;
    [ObservableProperty] private int _customerDisplayMonitorIndex = 1;
    [ObservableProperty] private string? _statusMessage;

    public ObservableCollection<string> CashDrawerModes { get; } = new(["Disabled", "ViaPrinter", "DirectSerial"]);
    public ObservableCollection<MonitorOption> AvailableMonitors { get; } = [];

    public HardwareSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        PopulateMonitors();
        // Not awaited: the load runs inside the constructor until its first await and finishes
        // later, so the properties hold their defaults until then and a load failure shows only as
        // StatusMessage.
        _ = LoadAsync();
    }

    private void PopulateMonitors()
    {
        var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime
            as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;

        var screens = mainWindow?.Screens;
        // With no main window or no reported screens, a single placeholder at index 0 keeps the
        // monitor picker from being empty.
        if (screens is null || screens.All.Count == 0)
        {
            AvailableMonitors.Add(new MonitorOption(0, "Monitor 1"));
            return;
        }

        for (var i = 0; i < screens.All.Count; i++)
        {
            var screen = screens.All[i];
            var primaryLabel = screen.IsPrimary ? " (Primary)" : string.Empty;
            // Labels are one-based while the stored index is zero-based: with two screens where
            // the second is a primary 1920×1080, that entry gets index 1 and the label "Monitor 2:
            // 1920×1080 (Primary)".
            var label = $"Monitor {i + 1}: {screen.Bounds.Width}×{screen.Bounds.Height}{primaryLabel}";
            AvailableMonitors.Add(new MonitorOption(i, label));
        }
    }

    private async Task LoadAsync()
    {
        _isLoading = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var s = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            // The ?? fallbacks cover a null result, and unparsable text also falls back below, so
            // a stored "abc" gives false and "x" gives index 1.
            CashDrawerMode = await s.GetAsync("Hardware.CashDrawerMode", "Disabled") ?? "Disabled";
            CashDrawerSerialPort = await s.GetAsync("Hardware.CashDrawerSerialPort", "") ?? "";
            var enabled = await s.GetAsync("Hardware.CustomerDisplayEnabled", "false") ?? "false";
            CustomerDisplayEnabled = bool.TryParse(enabled, out var b) && b;
            var idx = await s.GetAsync("Hardware.CustomerDisplayMonitorIndex", "1") ?? "1";
            CustomerDisplayMonitorIndex = int.TryParse(idx, out var i) ? i : 1;
            _loaded = true;
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
        finally
        {
            _isLoading = false;
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        StatusMessage = null;
        if (!_loaded)
        {
            StatusMessage = "Hardware settings were not loaded; nothing was saved";
            return;
        }
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        await mediator.Send(new SaveSettingCommand("Hardware.CashDrawerMode", CashDrawerMode));
        await mediator.Send(new SaveSettingCommand("Hardware.CashDrawerSerialPort", CashDrawerSerialPort));
        // Stored as lowercase "true" or "false"; bool.TryParse in LoadAsync accepts either case,
        // so the value round-trips.
        await mediator.Send(new SaveSettingCommand("Hardware.CustomerDisplayEnabled", CustomerDisplayEnabled.ToString().ToLowerInvariant()));
        await mediator.Send(new SaveSettingCommand("Hardware.CustomerDisplayMonitorIndex", CustomerDisplayMonitorIndex.ToString()));

        // Restart the customer display so the new monitor / enable state takes effect.
        if (scope.ServiceProvider.GetRequiredService<ICustomerDisplay>() is CustomerDisplayService display)
        {
            // Skipped without notice when the registered ICustomerDisplay is some other
            // implementation; the status still reads Saved.
            await display.RestartAsync();
        }

        StatusMessage = "Saved";
    }

    [RelayCommand]
    private async Task ReopenDisplayAsync()
    {
        StatusMessage = null;
        using var scope = _serviceProvider.CreateScope();
        // If the resolved display is not a CustomerDisplayService, nothing is restarted and
        // StatusMessage stays cleared.
        if (scope.ServiceProvider.GetRequiredService<ICustomerDisplay>() is CustomerDisplayService display)
        {
            await display.RestartAsync();
            StatusMessage = "Customer display reopened";
        }
    }

    [RelayCommand]
    private async Task TestKickAsync()
    {
        StatusMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var result = await mediator.Send(new KickCashDrawerCommand(0, "Test from settings"));
            // A failed result without its own error text gets a generic message; exceptions thrown
            // by the send are caught below and shown instead.
            StatusMessage = result.Success ? "Cash drawer kicked" : (result.ErrorMessage ?? "Cash drawer did not respond");
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }
}
