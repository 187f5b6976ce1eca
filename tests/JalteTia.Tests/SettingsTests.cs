using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Cashiers.Queries;
using JalteTia.Application.Common.Helpers;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models.Receipts;
using JalteTia.Application.License.Commands;
using JalteTia.Application.Receipts.Commands;
using JalteTia.Application.Settings.Queries;
using JalteTia.Domain.Enums;
using JalteTia.Infrastructure.Persistence;
using JalteTia.ViewModels;
using JalteTia.ViewModels.Pages;
using JalteTia.Views.Pages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalteTia.Tests;

/// <summary>The settings page: each section's save against its readers, cashiers, reset, licence, views.</summary>
public class SettingsTests
{
    /// <summary>The section view models load their stored values in the constructor, unawaited.</summary>
    private static async Task<T> Loaded<T>(T section)
    {
        await Task.Delay(500);
        return section;
    }

    [AvaloniaFact]
    public async Task Connection_test_PIN_and_test_invoice_reach_the_saved_SDC_from_the_view_and_a_wrong_port_reports_offline()
    {
        using var host = new TestHost();
        var section = await Loaded(new ConnectionSectionViewModel(host.Services, 0));
        var window = new Window { Content = new ConnectionSettingsView { DataContext = section } };
        window.Show();
        string? Status() => window.GetVisualDescendants().OfType<TextBlock>().Last().Text;
        var commands = window.GetVisualDescendants().OfType<Button>().Select(b => b.Command).ToList();
        Assert.Contains(section.VerifySdcPinCommand, commands);
        Assert.Contains(section.FiscalizeTestInvoiceCommand, commands);
        var pinBox = window.GetVisualDescendants().OfType<TextBox>().Single(t => t.PasswordChar != default);

        section.SdcHost = "127.0.0.1";
        section.SdcPort = StandIns.SdcPort.ToString();
        await section.SaveCommand.ExecuteAsync(null);
        await section.TestConnectionCommand.ExecuteAsync(null);
        Assert.StartsWith("SDC online", section.StatusMessage);
        pinBox.Text = "0000";
        await section.VerifySdcPinCommand.ExecuteAsync(null);
        Assert.Equal("SDC PIN: IncorrectPin", Status());
        pinBox.Text = "1234";
        await section.VerifySdcPinCommand.ExecuteAsync(null);
        Assert.Equal("SDC PIN: Verified", Status());
        await section.FiscalizeTestInvoiceCommand.ExecuteAsync(null);
        Assert.StartsWith("Test invoice signed: STNDIN01-", Status());
        // In training mode the device is asked for a training invoice, not a fiscal one.
        await host.SetSetting("System.TrainingMode", "true");
        await section.FiscalizeTestInvoiceCommand.ExecuteAsync(null);
        Assert.Contains("THIS IS NOT A FISCAL INVOICE", host.Query(db => db.FiscalInvoices.OrderByDescending(i => i.Id).First().Journal));
        window.Close();

        section.SdcPort = "1";
        await section.SaveCommand.ExecuteAsync(null);
        await section.TestConnectionCommand.ExecuteAsync(null);
        Assert.StartsWith("SDC offline", section.StatusMessage);
    }

    [Fact]
    public async Task Saved_SMTP_settings_are_the_ones_the_receipt_mail_goes_through()
    {
        using var host = new TestHost();
        var email = await Loaded(new EmailSectionViewModel(host.Services));
        (email.SmtpHost, email.SmtpPort, email.SmtpUseSsl) = ("127.0.0.1", StandIns.SmtpPort.ToString(), false);
        (email.FromAddress, email.FromName) = ("shop@example.test", "Corner Shop");
        await email.SaveCommand.ExecuteAsync(null);
        Assert.Equal("127.0.0.1", (await Loaded(new EmailSectionViewModel(host.Services))).SmtpHost);

        var before = StandIns.Mails().Length;
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<IEmailService>().SendReceiptAsync("buyer@example.test", [1], [2], "INV-7");
        var mail = await File.ReadAllTextAsync((await StandIns.WaitForFiles(StandIns.Mails, before))[^1]);
        Assert.Contains("shop@example.test", mail);
        Assert.Contains("Invoice #INV-7", mail);
    }

    private sealed class RecordingPrinter : IReceiptPrinter
    {
        public ThermalReceiptData? Printed { get; private set; }
        public bool IsAvailable => true;

        public Task<bool> PrintThermalAsync(ThermalReceiptData data)
        {
            Printed = data;
            return Task.FromResult(true);
        }
    }

    [Fact]
    public async Task Printer_sections_save_where_test_and_kitchen_prints_go_and_the_receipt_width()
    {
        using var host = new TestHost();
        await host.PointAtStandIns();
        var printer = await Loaded(new PrinterSectionViewModel(host.Services));
        printer.Connection.Init("Network", $"127.0.0.1:{StandIns.PrinterPort}");
        printer.PaperWidth = "58";
        await printer.SaveCommand.ExecuteAsync(null);
        var before = StandIns.PrinterJobs(StandIns.PrinterPort).Length;
        await printer.TestPrintCommand.ExecuteAsync(null);
        Assert.Equal("Test print sent", printer.StatusMessage);
        var job = (await StandIns.WaitForFiles(() => StandIns.PrinterJobs(StandIns.PrinterPort), before))[^1];
        Assert.Contains("PRINTER TEST", Encoding.Latin1.GetString(await File.ReadAllBytesAsync(job)));

        // A sale's thermal receipt is built at the saved width.
        var (_, invoice) = await InfrastructureTests.SellAsync(host);
        var recorder = new RecordingPrinter();
        using (var scope = host.Services.CreateScope())
        {
            var sp = scope.ServiceProvider;
            var handler = new PrintReceiptHandler(sp.GetRequiredService<IJalteTiaDbContext>(), recorder, sp.GetRequiredService<IPdfGenerator>(),
                sp.GetRequiredService<IEmailService>(), sp.GetRequiredService<ISettingsService>(), sp.GetRequiredService<IFormattingService>());
            await handler.Handle(new PrintReceiptCommand(invoice.Id, ReceiptOutputType.ThermalPrint), default);
        }
        Assert.Equal(58, recorder.Printed?.PaperWidthMm);

        var kitchen = await Loaded(new KitchenPrinterSectionViewModel(host.Services));
        kitchen.Kitchen.Init("Network", $"127.0.0.1:{StandIns.KitchenPort}");
        await kitchen.SaveCommand.ExecuteAsync(null);
        before = StandIns.PrinterJobs(StandIns.KitchenPort).Length;
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<IKitchenPrinter>().PrintNewItemsAsync(7, [new KitchenPrintItem("Goulash", 2, null, "T4")]);
        job = (await StandIns.WaitForFiles(() => StandIns.PrinterJobs(StandIns.KitchenPort), before))[^1];
        Assert.Contains("Goulash", Encoding.Latin1.GetString(await File.ReadAllBytesAsync(job)));
        Assert.Equal($"127.0.0.1:{StandIns.KitchenPort}", (await Loaded(new KitchenPrinterSectionViewModel(host.Services))).Kitchen.NetworkAddress);
    }

    [Fact]
    public async Task Rules_locale_system_and_branding_save_under_the_keys_their_readers_use()
    {
        using var host = new TestHost();
        var rules = await Loaded(new BusinessRulesSectionViewModel(host.Services));
        (rules.DiscountStacking, rules.ManagerDiscountThreshold) = (true, "abc");
        await rules.SaveCommand.ExecuteAsync(null);
        Assert.Null(await host.Setting("BusinessRules.DiscountStacking"));
        rules.ManagerDiscountThreshold = "12.5";
        await rules.SaveCommand.ExecuteAsync(null);
        Assert.Equal(("true", "false", "12.5"), (await host.Setting("BusinessRules.DiscountStacking"),
            await host.Setting("BusinessRules.ParkedCartCarryOver"), await host.Setting("BusinessRules.ManagerDiscountThreshold")));

        var system = await Loaded(new SystemSectionViewModel(host.Services));
        system.TrainingMode = true;
        await system.SaveCommand.ExecuteAsync(null);
        Assert.Equal("true", await host.Setting("System.TrainingMode"));

        var branding = await Loaded(new BrandingSectionViewModel(host.Services));
        branding.CompanyName = "Corner Shop";
        await branding.SaveCommand.ExecuteAsync(null);
        Assert.Equal("Corner Shop", await host.Setting(SettingKeys.PropertyName));

        var locale = await Loaded(new LocaleSectionViewModel(host.Services));
        Assert.Contains("RS", locale.Countries);
        (locale.CountryCode, locale.CurrencyCode, locale.CurrencySymbol, locale.LocaleTaxIdLabel) = ("RS", "RSD", "din.", "PIB");
        locale.LocaleCashDenominations = "10, 20";
        await locale.LocaleSaveCommand.ExecuteAsync(null);
        Assert.Equal("Denominations must be comma separated numbers", locale.LocaleErrorMessage);
        locale.LocaleCashDenominations = "10,20,50";
        await locale.LocaleSaveCommand.ExecuteAsync(null);
        Assert.Equal("Saved", locale.LocaleStatusMessage);
        var profile = await host.Send(new GetActiveCountryProfileQuery());
        Assert.Equal(("RS", "RSD", "din.", "10,20,50"), (profile!.CountryCode, profile.CurrencyCode, profile.CurrencySymbol, profile.CashDenominations));
    }

    [Fact]
    public async Task Cashier_added_edited_and_given_a_new_PIN_logs_in_with_that_PIN_only()
    {
        using var host = new TestHost();
        var section = new CashiersSectionViewModel(host.Services);
        await section.LoadAsync();
        section.ShowAddFormCommand.Execute(null);
        (section.FormName, section.FormPin, section.FormPinConfirm) = ("Boris", "5678", "5679");
        await section.SaveFormCommand.ExecuteAsync(null);
        Assert.Equal("The PINs do not match", section.FormError);
        section.FormPinConfirm = "5678";
        await section.SaveFormCommand.ExecuteAsync(null);
        var boris = Assert.Single(section.Cashiers);

        section.ShowEditFormCommand.Execute(boris);
        (section.FormName, section.FormRole, section.FormPin, section.FormPinConfirm) = ("Boris B.", CashierRole.Admin, "12", "12");
        await section.SaveFormCommand.ExecuteAsync(null);
        Assert.True(section.IsFormVisible);
        Assert.NotNull(section.FormError);
        (section.FormPin, section.FormPinConfirm) = ("2468", "2468");
        await section.SaveFormCommand.ExecuteAsync(null);
        Assert.False(section.IsFormVisible);
        Assert.Equal(("Boris B.", CashierRole.Admin), (section.Cashiers[0].Name, section.Cashiers[0].Role));

        VerifyPinResponse? loggedIn = null;
        var login = new LoginViewModel(host.Services, cashier => loggedIn = cashier) { Pin = "5678" };
        await login.LoginCommand.ExecuteAsync(null);
        Assert.Null(loggedIn);
        login.Pin = "2468";
        await login.LoginCommand.ExecuteAsync(null);
        Assert.Equal(("Boris B.", CashierRole.Admin), (loggedIn?.CashierName, loggedIn?.Role));

        // The only active admin cannot be made a plain cashier.
        section.ShowEditFormCommand.Execute(section.Cashiers[0]);
        section.FormRole = CashierRole.Cashier;
        await section.SaveFormCommand.ExecuteAsync(null);
        Assert.Equal("No se puede desactivar al último Admin", section.FormError);
        section.CancelFormCommand.Execute(null);
        await section.LoadAsync();
        Assert.Equal(CashierRole.Admin, section.Cashiers[0].Role);

        // While sync owns the cashiers the section is read-only.
        await host.SetSetting("Sync.Enabled", "true");
        await section.LoadAsync();
        section.ShowAddFormCommand.Execute(null);
        Assert.False(section.IsFormVisible);
        Assert.NotNull(section.SyncBannerMessage);
    }

    [Fact]
    public async Task Factory_reset_takes_only_the_word_RESET_then_empties_the_data_and_keeps_the_schema()
    {
        using var host = new TestHost();
        await host.Send(new CreateCashierCommand("Ana", "4321", CashierRole.Admin));
        var section = new FactoryResetSectionViewModel(host.Services) { ConfirmationText = "reset" };
        await section.ResetCommand.ExecuteAsync(null);
        Assert.Contains("'RESET'", section.ErrorMessage);
        Assert.Single(await host.Send(new GetCashiersQuery()));

        section.ConfirmationText = "RESET";
        await section.ResetCommand.ExecuteAsync(null);
        Assert.Null(section.ErrorMessage);
        Assert.Empty(await host.Send(new GetCashiersQuery()));
        using (var scope = host.Services.CreateScope())
            Assert.Empty(await scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>().Database.GetPendingMigrationsAsync());
        Assert.IsType<FirstRunSetupViewModel>(host.Services.GetRequiredService<MainWindowViewModel>().Content);
    }

    [Fact]
    public async Task Offline_activation_with_a_file_that_is_no_licence_leaves_the_program_unlicensed_with_the_reason()
    {
        using var host = new TestHost();
        var file = Path.Combine(host.DataDir, "not-a-licence.p12");
        await File.WriteAllTextAsync(file, "not a certificate");
        var section = new LicenseSectionViewModel(host.Services) { LicenseFilePath = file };
        try
        {
            await section.ActivateOfflineCommand.ExecuteAsync(null);
            Assert.False(await host.Send(new ActivateLicenceOfflineCommand(file)));
        }
        finally
        {
            File.Delete(LicenseHelper.GetLicensePath());
        }

        Assert.Equal((false, "Lite", "Unlicensed"), (section.IsValid, section.TierText, section.LicensedTo));
        Assert.False(string.IsNullOrEmpty(section.InvalidReason));
        Assert.Equal(section.InvalidReason, section.StatusMessage);
        var gate = host.Services.GetRequiredService<IFeatureGate>();
        Assert.Equal(LicenseTier.Lite, gate.CurrentTier);
        Assert.False(gate.IsModuleAvailable("Hotel"));
    }

    [AvaloniaFact]
    public void Every_section_opens_its_view()
    {
        using var host = new TestHost();
        var page = new SettingsViewModel(host.Services, 1);
        var window = new Window { Content = new SettingsPageView { DataContext = page } };
        window.Show();
        foreach (var section in page.Sections)
        {
            page.SelectedSection = section;
            Dispatcher.UIThread.RunJobs();
            var view = window.GetVisualDescendants().OfType<UserControl>()
                .Single(c => c is not SettingsPageView && c.DataContext == section);
            Assert.Contains(view.GetVisualDescendants().OfType<TextBlock>(), t => !string.IsNullOrEmpty(t.Text));
        }
        window.Close();
    }
}
