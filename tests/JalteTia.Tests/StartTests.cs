using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Cashiers.Queries;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Settings.Commands;
using JalteTia.Application.Setup.Commands;
using JalteTia.Application.Setup.Queries;
using JalteTia.Domain.Enums;
using JalteTia.ViewModels;
using JalteTia.Views;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(JalteTia.Tests.HeadlessApp))]

namespace JalteTia.Tests;

/// <summary>
/// The program's App (resources, theme, view locator) on the headless platform, drawn with Skia so
/// the Inter font of the resources loads.
/// </summary>
public static class HeadlessApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            .WithInterFont();
}

/// <summary>The start: first-run setup, PIN login, the navigation and the main window.</summary>
public class StartTests
{
    private const string AdminPin = "4321";

    private static async Task CompleteFirstRunAsync(FirstRunSetupViewModel setup)
    {
        setup.AdminName = "Ana Admin";
        setup.AdminPin = AdminPin;
        setup.AdminPinConfirm = AdminPin;
        await setup.FinishCommand.ExecuteAsync(null);
        Assert.Null(setup.ErrorMessage);
    }

    [Fact]
    public async Task First_run_setup_creates_an_admin_who_can_log_in_and_a_wrong_PIN_is_refused()
    {
        using var host = new TestHost();
        var main = host.Services.GetRequiredService<MainWindowViewModel>();

        await main.ShowFirstRunOrLoginAsync();
        var setup = Assert.IsType<FirstRunSetupViewModel>(main.Content);

        setup.AdminName = "Ana Admin";
        setup.AdminPin = AdminPin;
        setup.AdminPinConfirm = "4312";
        await setup.FinishCommand.ExecuteAsync(null);
        Assert.Equal("The two PINs differ.", setup.ErrorMessage);
        Assert.True(await host.Send(new CheckFirstRunRequiredQuery()));

        setup.AdminPinConfirm = AdminPin;
        setup.SdcHost = "127.0.0.1";
        setup.SdcPort = "18888";
        setup.PrinterAddress = "127.0.0.1:19100";
        setup.RestaurantModeEnabled = true;
        await setup.FinishCommand.ExecuteAsync(null);

        var login = Assert.IsType<LoginViewModel>(main.Content);
        Assert.False(await host.Send(new CheckFirstRunRequiredQuery()));
        Assert.Equal("127.0.0.1", await host.Setting(SettingKeys.SdcHost));
        Assert.Equal("18888", await host.Setting(SettingKeys.SdcPort));
        Assert.Equal("127.0.0.1:19100", await host.Setting("Printer.Address"));
        Assert.Equal("true", await host.Setting(SettingKeys.RestaurantModeEnabled));
        Assert.Equal("false", await host.Setting(SettingKeys.HotelModeEnabled));

        // A wrong PIN is refused and the login stays.
        login.Pin = "1111";
        await login.LoginCommand.ExecuteAsync(null);
        Assert.Equal("Wrong PIN. Try again.", login.ErrorMessage);
        Assert.Same(login, main.Content);

        // The admin's PIN on the keypad opens the shell as that cashier.
        foreach (var digit in AdminPin)
            login.AppendDigitCommand.Execute(digit.ToString());
        await login.LoginCommand.ExecuteAsync(null);
        var shell = Assert.IsType<ShellViewModel>(main.Content);
        await shell.Loaded;
        Assert.Equal("Ana Admin", shell.CashierName);
        Assert.Equal(nameof(CashierRole.Admin), shell.CashierRole);
        Assert.NotNull(shell.CurrentPage);

        // The next start finds the admin and goes straight to the login.
        var restarted = new MainWindowViewModel(host.Services);
        await restarted.ShowFirstRunOrLoginAsync();
        Assert.IsType<LoginViewModel>(restarted.Content);
    }

    [Fact]
    public async Task Cashier_with_an_eight_digit_pin_logs_in_on_the_keypad()
    {
        using var host = new TestHost();
        await host.Send(new CreateCashierCommand("Olga", "12345678", CashierRole.Cashier));
        VerifyPinResponse? loggedIn = null;
        var login = new LoginViewModel(host.Services, cashier => loggedIn = cashier);
        foreach (var digit in "12345678")
            login.AppendDigitCommand.Execute(digit.ToString());
        await login.LoginCommand.ExecuteAsync(null);
        Assert.Equal("Olga", loggedIn?.CashierName);
    }

    [Fact]
    public async Task Navigation_lists_only_the_pages_the_unlicensed_tier_and_the_mode_settings_allow()
    {
        using var host = new TestHost();
        var gate = host.Services.GetRequiredService<IFeatureGate>();
        Assert.False(gate.IsModuleAvailable("Restaurant"));

        // Every mode on: without a licence the restaurant, hotel and inventory pages still stay out.
        await host.Send(new SaveSettingCommand(SettingKeys.RestaurantModeEnabled, "true"));
        await host.Send(new SaveSettingCommand(SettingKeys.HotelModeEnabled, "true"));
        await host.Send(new SaveSettingCommand(SettingKeys.InventoryEnabled, "true"));

        var keys = (await ShellViewModel.GetAvailablePagesAsync(host.Services)).Select(p => p.Key).ToList();
        Assert.Equal(
            ShellViewModel.AllPages.Where(p => p.Module is null || gate.IsModuleAvailable(p.Module)).Select(p => p.Key),
            keys);
        // Unlicensed, the licence grants the Retail module only.
        Assert.Equal(["pos", "products", "invoices", "settings"], keys);

        // The shell of a logged-in cashier shows the same entries.
        var admin = await host.Send(new CreateInitialAdminCommand("Ana Admin", AdminPin));
        var cashier = await host.Send(new VerifyPinQuery(AdminPin));
        Assert.NotNull(cashier);
        Assert.Equal(admin.CashierId, cashier.CashierId);
        var shell = new ShellViewModel(host.Services, cashier, () => { });
        await shell.Loaded;
        Assert.Equal(keys, shell.NavItems.Select(i => i.Page.Key));
        Assert.True(shell.NavItems[0].IsSelected);

        // The mode settings decide where the licence would allow the module (a test gate that
        // allows every module; the program's gate is the licence's).
        var services = new ServiceCollection();
        CompositionRoot.ConfigureServices(services);
        services.AddSingleton<IFeatureGate, EveryModuleGate>();
        using var everyModule = services.BuildServiceProvider();
        await host.Send(new SaveSettingCommand(SettingKeys.RestaurantModeEnabled, "false"));
        var withoutRestaurant = (await ShellViewModel.GetAvailablePagesAsync(everyModule)).Select(p => p.Key).ToList();
        Assert.DoesNotContain("restaurant", withoutRestaurant);
        Assert.Contains("hotel", withoutRestaurant);
        Assert.Contains("inventory", withoutRestaurant);
        await host.Send(new SaveSettingCommand(SettingKeys.RestaurantModeEnabled, "true"));
        Assert.Equal(
            ShellViewModel.AllPages.Select(p => p.Key),
            (await ShellViewModel.GetAvailablePagesAsync(everyModule)).Select(p => p.Key));
    }

    private sealed class EveryModuleGate : IFeatureGate
    {
        public LicenseTier CurrentTier => LicenseTier.Pro;
        public bool IsModuleAvailable(string module) => true;
    }

    [AvaloniaFact]
    public async Task MainWindow_opens_headless_with_every_resource_resolved()
    {
        // Every brush and font key of the views and the theme is defined in the App resources.
        var missing = UsedResourceKeys().Where(key => !Avalonia.Application.Current!.TryFindResource(key, out _)).ToList();
        Assert.Empty(missing);

        using var host = new TestHost();
        var main = host.Services.GetRequiredService<MainWindowViewModel>();
        var window = new MainWindow { DataContext = main };
        window.Show();
        try
        {
            await main.StartAsync();
            await main.BackgroundStarted;
            Dispatcher.UIThread.RunJobs();

            // The theme's styles take their values from the resources.
            Assert.Same(Resource("BgRootBrush"), window.Background);
            Assert.Equal(Resource("FontRegular"), window.FontFamily);
            var setupView = Assert.Single(window.GetVisualDescendants().OfType<FirstRunSetupView>());
            var finish = setupView.GetVisualDescendants().OfType<Button>().Single(b => b.Classes.Contains("primary"));
            Assert.Same(Resource("AccentBrush"), finish.Background);

            await CompleteFirstRunAsync(Assert.IsType<FirstRunSetupViewModel>(main.Content));
            Dispatcher.UIThread.RunJobs();
            var loginView = Assert.Single(window.GetVisualDescendants().OfType<LoginView>());
            Assert.Contains(loginView.GetVisualDescendants().OfType<Button>(), b => b.Classes.Contains("numpad-enter"));

            var login = Assert.IsType<LoginViewModel>(main.Content);
            login.Pin = AdminPin;
            await login.LoginCommand.ExecuteAsync(null);
            var shell = Assert.IsType<ShellViewModel>(main.Content);
            await shell.Loaded;
            Dispatcher.UIThread.RunJobs();
            var shellView = Assert.Single(window.GetVisualDescendants().OfType<ShellView>());
            var navButtons = shellView.GetVisualDescendants().OfType<Button>()
                .Where(b => b.Classes.Contains("sidebar-btn-active")).ToList();
            Assert.Equal(shell.NavItems[0].Title, Assert.Single(navButtons).Content);

            // Every entry opens a view for its page.
            foreach (var item in shell.NavItems)
            {
                shell.NavigateCommand.Execute(item);
                Dispatcher.UIThread.RunJobs();
                Assert.NotNull(shell.CurrentPage);
                var pageView = shellView.GetVisualDescendants().OfType<UserControl>()
                    .FirstOrDefault(v => v.DataContext == shell.CurrentPage && v is not ShellView);
                Assert.NotNull(pageView);
                Assert.DoesNotContain(window.GetVisualDescendants().OfType<TextBlock>(),
                    t => t.Text?.StartsWith("View not found", StringComparison.Ordinal) == true);
            }

            shell.LogoutCommand.Execute(null);
            Dispatcher.UIThread.RunJobs();
            Assert.IsType<LoginViewModel>(main.Content);
        }
        finally
        {
            window.Close();
            await CompositionRoot.StopBackgroundServicesAsync(host.Services);
        }
    }

    [AvaloniaFact]
    public async Task Manager_PIN_dialog_runs_the_action_only_after_a_manager_PIN()
    {
        using var host = new TestHost();
        await host.Send(new CreateInitialAdminCommand("Ana Admin", AdminPin));
        await host.Send(new CreateCashierCommand("Ivo", "5555", CashierRole.Cashier));

        var dialog = host.Services.GetRequiredService<ManagerPinDialogViewModel>();
        var view = new ManagerPinDialogView { DataContext = dialog };
        var window = new Window { Content = view };
        window.Show();
        try
        {
            Dispatcher.UIThread.RunJobs();
            Assert.False(view.IsVisible);

            var approved = 0;
            dialog.RequestPin(() => approved++);
            Dispatcher.UIThread.RunJobs();
            Assert.True(view.IsVisible);

            dialog.Pin = "5555";
            await dialog.VerifyCommand.ExecuteAsync(null);
            Assert.Equal(0, approved);
            Assert.True(dialog.IsOpen);
            Assert.NotNull(dialog.ErrorMessage);

            dialog.Pin = AdminPin;
            await dialog.VerifyCommand.ExecuteAsync(null);
            Assert.Equal(1, approved);
            Assert.False(dialog.IsOpen);
            Assert.Equal("Ana Admin", dialog.LastVerifiedManagerName);

            dialog.RequestPin(() => approved++);
            dialog.CancelCommand.Execute(null);
            Assert.False(dialog.IsOpen);
            Assert.Equal(1, approved);
        }
        finally
        {
            window.Close();
        }
    }

    private static object? Resource(string key) =>
        Avalonia.Application.Current!.TryFindResource(key, out var value) ? value : null;

    /// <summary>
    /// The resource keys named in the program's views and theme: {DynamicResource}/{StaticResource}
    /// in XAML, and the brush, colour and font key strings in C#. The two foreign page copies kept
    /// out of the build are skipped.
    /// </summary>
    private static SortedSet<string> UsedResourceKeys()
    {
        var src = Path.Combine(RepoRoot(), "JalteTia", "src");
        string[] foreign =
        [
            Path.Combine(src, "Views", "Pages", "PosProductGridPageView.2.axaml"),
            Path.Combine(src, "Views", "Pages", "AdvanceInvoicesPageView.2.axaml"),
        ];
        var xaml = new Regex(@"\{(?:DynamicResource|StaticResource)\s+(?:ResourceKey=)?([A-Za-z]+)\s*\}");
        var code = new Regex(@"""([A-Z][A-Za-z]*(?:Brush|Color)|Font(?:Display|Regular))""");

        var keys = new SortedSet<string>();
        foreach (var file in Directory.EnumerateFiles(src, "*", SearchOption.AllDirectories))
        {
            if (foreign.Contains(file))
                continue;
            var regex = file.EndsWith(".cs", StringComparison.Ordinal) ? code
                : file.EndsWith(".axaml", StringComparison.Ordinal) || file.EndsWith(".xaml", StringComparison.Ordinal) ? xaml
                : null;
            if (regex is null)
                continue;
            foreach (Match match in regex.Matches(File.ReadAllText(file)))
                keys.Add(match.Groups[1].Value);
        }

        Assert.Contains("AccentBrush", keys);
        return keys;
    }

    private static string RepoRoot([CallerFilePath] string thisFile = "") =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile)!, "..", ".."));
}
