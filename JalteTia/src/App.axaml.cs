using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using JalteTia.ViewModels;
using JalteTia.Views;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia;

public partial class App : Avalonia.Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // The program's class styles (primary, outline, tab, numpad, sidebar-btn, ...). The
        // populate method does not use its service provider.
        CompiledAvaloniaXaml.ThemeStyles.PopulateTheme(null!, Styles);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Headless tests run without a desktop lifetime and build their own services and windows.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var services = new ServiceCollection();
            CompositionRoot.ConfigureServices(services);
            var provider = services.BuildServiceProvider();

            var viewModel = provider.GetRequiredService<MainWindowViewModel>();
            desktop.MainWindow = new MainWindow { DataContext = viewModel };
            // The customer display is a second window; closing the main window ends the program.
            desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
            desktop.Exit += (_, _) =>
            {
                // Off the UI thread, so the stops' continuations need not wait for the blocked dispatcher.
                Task.Run(async () =>
                {
                    await CompositionRoot.StopBackgroundServicesAsync(provider);
                    await provider.DisposeAsync();
                }).GetAwaiter().GetResult();
            };

            // Migrates the database, starts the background parts, then shows first-run setup or
            // the PIN login.
            _ = viewModel.StartAsync();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
