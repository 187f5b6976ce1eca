using JalteTia.Application;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Hardware;
using JalteTia.Infrastructure;
using JalteTia.Infrastructure.Hotel;
using JalteTia.Infrastructure.Persistence;
using JalteTia.Infrastructure.Sync;
using JalteTia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia;

/// <summary>
/// The program's one service collection: the application layer, the infrastructure layer and the
/// UI's own view models and services. The program and the tests both build it from here.
/// </summary>
public static class CompositionRoot
{
    public static IServiceCollection ConfigureServices(IServiceCollection services)
    {
        services.AddLogging(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Warning));
        services.AddApplicationLayer();
        services.AddInfrastructureLayer();

        // UI: the customer display window, the shell and the manager PIN prompt the pages embed
        // (each page gets its own prompt).
        services.AddSingleton<ICustomerDisplay, CustomerDisplayService>();
        services.AddSingleton<MainWindowViewModel>();
        services.AddTransient<ManagerPinDialogViewModel>();
        return services;
    }

    /// <summary>Creates or updates the SQLite database with the migrations of the infrastructure layer.</summary>
    public static async Task MigrateDatabaseAsync(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>().Database.MigrateAsync();
    }

    /// <summary>
    /// Starts the parts that run on their own: the SDC status poll, sync (which starts the audit
    /// and stock uploaders, the sync status poll and through it the hub) and the hotel night audit.
    /// Each start runs off the caller's thread; a host that cannot be reached is only logged.
    /// </summary>
    public static Task StartBackgroundServicesAsync(IServiceProvider services)
    {
        var logger = services.GetRequiredService<ILogger<MainWindowViewModel>>();
        return Task.WhenAll(
            Start("SDC status monitor", () => services.GetRequiredService<ISdcStatusMonitor>().StartAsync()),
            Start("sync", () => services.GetRequiredService<SyncBackgroundService>().StartAsync()),
            Start("night audit", () => services.GetRequiredService<AccommodationPostingService>().StartAsync()));

        Task Start(string name, Func<Task> start) => Task.Run(async () =>
        {
            try { await start(); }
            catch (Exception ex) { logger.LogWarning(ex, "Starting the {Name} failed", name); }
        });
    }

    public static async Task StopBackgroundServicesAsync(IServiceProvider services)
    {
        try
        {
            await services.GetRequiredService<ISdcStatusMonitor>().StopAsync();
            await services.GetRequiredService<SyncBackgroundService>().StopAsync();
            await services.GetRequiredService<AccommodationPostingService>().StopAsync();
        }
        catch (Exception ex)
        {
            services.GetRequiredService<ILogger<MainWindowViewModel>>().LogWarning(ex, "Stopping the background services failed");
        }
    }
}
