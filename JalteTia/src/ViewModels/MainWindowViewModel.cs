using CommunityToolkit.Mvvm.ComponentModel;
using JalteTia.Application.Cashiers.Queries;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Setup.Queries;
using JalteTia.Hardware;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.ViewModels;

/// <summary>
/// What the main window shows: the start-up message, first-run setup, the PIN login or, after a
/// login, the shell with its navigation.
/// </summary>
public partial class MainWindowViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    /// <summary>FirstRunSetupViewModel, LoginViewModel or ShellViewModel; null while starting.</summary>
    [ObservableProperty]
    private ObservableObject? _content;

    [ObservableProperty]
    private string? _statusMessage = "Starting…";

    public MainWindowViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>Completes when the background parts have started (their first polls included).</summary>
    public Task BackgroundStarted { get; private set; } = Task.CompletedTask;

    public async Task StartAsync()
    {
        try
        {
            await CompositionRoot.MigrateDatabaseAsync(_serviceProvider);
        }
        catch (Exception ex)
        {
            _serviceProvider.GetRequiredService<ILogger<MainWindowViewModel>>().LogError(ex, "Database migration failed");
            StatusMessage = "The database could not be opened: " + ex.Message;
            return;
        }

        // Not awaited: a host that is slow to answer must not hold up the login.
        BackgroundStarted = CompositionRoot.StartBackgroundServicesAsync(_serviceProvider);

        // Opens the customer display window when the hardware settings enable it.
        if (_serviceProvider.GetRequiredService<ICustomerDisplay>() is CustomerDisplayService display)
            await display.RestartAsync();

        await ShowFirstRunOrLoginAsync();
    }

    public async Task ShowFirstRunOrLoginAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var firstRun = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new CheckFirstRunRequiredQuery());
        StatusMessage = null;
        Content = firstRun
            ? new FirstRunSetupViewModel(_serviceProvider, ShowLogin)
            : new LoginViewModel(_serviceProvider, OnLoggedIn);
    }

    private void ShowLogin() => Content = new LoginViewModel(_serviceProvider, OnLoggedIn);

    private void OnLoggedIn(VerifyPinResponse cashier)
    {
        Content = new ShellViewModel(_serviceProvider, cashier, ShowLogin);
    }
}
