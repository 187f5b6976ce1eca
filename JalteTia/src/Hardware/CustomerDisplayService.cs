using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Hardware;

/// <summary>
/// The customer-facing display: a borderless window on the monitor that
/// "Hardware.CustomerDisplayMonitorIndex" names, shown while "Hardware.CustomerDisplayEnabled" is
/// true. Double-click closes it; dragging with the left button moves it between monitors.
/// <see cref="RestartAsync"/> re-reads the settings and reopens it.
/// </summary>
public sealed class CustomerDisplayService : ICustomerDisplay
{
    private readonly IServiceProvider _serviceProvider;
    private Window? _window;
    private TextBlock? _headline;
    private TextBlock? _detail;
    private bool _isEnabled;

    public CustomerDisplayService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public bool IsEnabled => _isEnabled;

    public async Task RestartAsync()
    {
        int monitorIndex;
        using (var scope = _serviceProvider.CreateScope())
        {
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            _isEnabled = bool.TryParse(await settings.GetAsync("Hardware.CustomerDisplayEnabled", "false"), out var on) && on;
            monitorIndex = int.TryParse(await settings.GetAsync("Hardware.CustomerDisplayMonitorIndex", "1"), out var i) ? i : 1;
        }

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            _window?.Close();
            _window = null;
            if (_isEnabled)
                Open(monitorIndex);
        });
    }

    public void ShowIdle() => Show("Welcome", string.Empty);

    public void ShowCart(IReadOnlyList<DisplayItem> items, decimal total) =>
        Show($"Total {Money(total)}",
            string.Join(Environment.NewLine, items.Select(i => $"{i.Quantity:0.###} × {i.Name}   {Money(i.LineTotal)}")));

    public void ShowPayment(decimal total, decimal tendered, decimal change) =>
        Show($"Total {Money(total)}", $"Paid {Money(tendered)}{Environment.NewLine}Change {Money(change)}");

    public void ShowThankYou() => Show("Thank you!", string.Empty);

    private static string Money(decimal amount) => amount.ToString("N2", CultureInfo.CurrentCulture);

    private void Show(string headline, string detail)
    {
        if (!_isEnabled)
            return;
        Dispatcher.UIThread.Post(() =>
        {
            if (_headline is null || _detail is null)
                return;
            _headline.Text = headline;
            _detail.Text = detail;
        });
    }

    private void Open(int monitorIndex)
    {
        _headline = new TextBlock
        {
            Text = "Welcome", FontSize = 56, Foreground = Brushes.White,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        _detail = new TextBlock
        {
            FontSize = 28, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        var window = new Window
        {
            Title = "JalteTia customer display",
            SystemDecorations = SystemDecorations.None,
            Background = new SolidColorBrush(Color.Parse("#1E293B")),
            Width = 800,
            Height = 480,
            Content = new StackPanel
            {
                Spacing = 24, VerticalAlignment = VerticalAlignment.Center,
                Children = { _headline, _detail }
            }
        };
        window.DoubleTapped += (_, _) => window.Close();
        window.PointerPressed += (_, e) =>
        {
            if (e.GetCurrentPoint(window).Properties.IsLeftButtonPressed)
                window.BeginMoveDrag(e);
        };
        window.Closed += (_, _) =>
        {
            if (_window == window)
                _window = null;
        };

        // Full screen on the chosen monitor; a plain window when that monitor is not there.
        var screens = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow?.Screens.All;
        if (screens is not null && monitorIndex >= 0 && monitorIndex < screens.Count)
        {
            var screen = screens[monitorIndex];
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Position = screen.Bounds.Position;
            window.WindowState = WindowState.FullScreen;
        }

        _window = window;
        window.Show();
    }
}
