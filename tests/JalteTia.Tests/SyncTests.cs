using System.Net.Http.Json;
using System.Text.Json;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Fiscalization.Commands;
using JalteTia.Application.Shifts.Commands;
using JalteTia.Application.Sync;
using JalteTia.Application.Sync.Commands;
using JalteTia.Domain.Enums;
using JalteTia.Infrastructure.Persistence;
using JalteTia.ViewModels.Pages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalteTia.Tests;

/// <summary>The Sync settings section and the sync services against the back office stand-in.</summary>
public class SyncTests
{
    private const string ManagerPin = "4711";
    private static readonly HttpClient Admin = new();
    private static string SyncUrl => $"http://127.0.0.1:{StandIns.SyncPort}";

    private static async Task<JsonElement[]> PushesAsync(string kind) =>
        await Admin.GetFromJsonAsync<JsonElement[]>($"{SyncUrl}/admin/pushes/{kind}") ?? [];

    private static async Task AdminPostAsync(string path) =>
        (await Admin.PostAsync(SyncUrl + path, null)).EnsureSuccessStatusCode();

    private static async Task UntilAsync(Func<Task<bool>> done)
    {
        for (var i = 0; i < 150 && !await done(); i++) await Task.Delay(100);
    }

    /// <summary>The section with its stored settings loaded, a local manager, a fresh back office.</summary>
    private static async Task<SyncSectionViewModel> SectionAsync(TestHost host)
    {
        await host.PointAtStandIns();
        await AdminPostAsync("/admin/reset");
        await host.Send(new CreateCashierCommand("Mara", ManagerPin, CashierRole.Admin));
        var section = new SyncSectionViewModel(host.Services);
        await UntilAsync(() => Task.FromResult(section.ClientFingerprint != ""));
        section.ApiUrl = SyncUrl;
        return section;
    }

    /// <summary>Activates with the stand-in's code, then the manager PIN runs the store bootstrap.</summary>
    private static async Task<SyncSectionViewModel> ActivateAsync(TestHost host)
    {
        var section = await SectionAsync(host);
        section.RegistrationCode = StandIns.SyncCode;
        await section.ActivateCommand.ExecuteAsync(null);
        Assert.True(section.IsActivated, section.StatusMessage);
        Assert.True(section.ManagerPinDialog.IsOpen);

        section.ManagerPinDialog.Pin = ManagerPin;
        await section.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
        await UntilAsync(() => Task.FromResult(section.StatusMessage?.StartsWith("Store data") == true));
        Assert.Equal("Store data synced from back office", section.StatusMessage);
        return section;
    }

    private static async Task<FiscalizeSaleResponse> SellEspressoAsync(TestHost host, int shiftId)
    {
        using var scope = host.Services.CreateScope();
        var espresso = await scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>().Products.SingleAsync(p => p.Name == "Espresso");
        var cart = scope.ServiceProvider.GetRequiredService<ICartService>();
        cart.NewCart(1);
        cart.AddItem(espresso, 2m);
        var response = await host.Send(new FiscalizeSaleCommand(1, "Ana", "", [new PaymentEntry(PaymentType.Cash, 5m)], false, shiftId));
        Assert.True(response.Success, response.ErrorMessage);
        return response;
    }

    /// <summary>Starts the program's background parts and waits for the hub connection.</summary>
    private static async Task<ISyncHubClient> StartSyncAsync(TestHost host)
    {
        await CompositionRoot.StartBackgroundServicesAsync(host.Services);
        var hub = host.Services.GetRequiredService<ISyncHubClient>();
        await UntilAsync(() => Task.FromResult(hub.State == SyncHubState.Connected));
        Assert.Equal(SyncHubState.Connected, hub.State);
        return hub;
    }

    [Fact]
    public async Task Activation_with_the_back_office_code_and_the_bootstrap_fill_the_catalogue_and_a_wrong_code_is_refused()
    {
        using var host = new TestHost();
        var section = await SectionAsync(host);
        section.RegistrationCode = "XYZ-000-000";
        await section.ActivateCommand.ExecuteAsync(null);
        Assert.True(section.IsStatusError);
        Assert.Equal("Unknown or expired registration code.", section.StatusMessage);
        Assert.False(section.IsActivated);
        Assert.Null(await host.Setting("Sync.IsActivated"));

        section = await ActivateAsync(host);
        Assert.Equal("POS-01", section.DeviceName);
        Assert.Equal("Stand-in Store", section.StoreName);
        Assert.Equal(SyncUrl, await host.Setting("Sync.ApiUrl"));
        Assert.Equal("1", await host.Setting(SettingKeys.DeviceId));
        Assert.Equal("true", await host.Setting("Sync.Enabled"));

        Assert.Equal(["Croissant", "Espresso", "Mineral water 0.5l"], host.Query(db => db.Products.Select(p => p.Name).OrderBy(n => n).ToList()));
        Assert.Equal(2, host.Query(db => db.Categories.Count()));
        Assert.Equal(["Ana", "Marko"], host.Query(db => db.Cashiers.Select(c => c.Name).OrderBy(n => n).ToList()));
        Assert.Equal(2, host.Query(db => db.Customers.Count()));
        Assert.Equal(2, host.Query(db => db.Suppliers.Count()));
        Assert.Equal("Stand-in Shop d.o.o.", await host.Setting("Branding.CompanyName"));
        // Synced from the back office, the catalogue and the cashiers are read-only here.
        Assert.False(await host.Services.GetRequiredService<ICatalogWritePolicy>().CanWriteCatalogAsync());
        Assert.False(await host.Services.GetRequiredService<ICashierWritePolicy>().CanWriteCashiersAsync());
    }

    [Fact]
    public async Task Fiscalized_sale_and_closed_shift_are_pushed_and_marked_synced_with_a_backup()
    {
        using var host = new TestHost();
        await ActivateAsync(host);
        var shift = await host.Send(new OpenShiftCommand(1, 50m));

        var sale = await SellEspressoAsync(host, shift.ShiftId);
        await UntilAsync(() => Task.FromResult(host.Query(db => db.FiscalInvoices.Single().SyncedAt) != null));
        Assert.NotNull(host.Query(db => db.FiscalInvoices.Single().SyncedAt));
        var invoice = Assert.Single(await PushesAsync("invoices")).GetProperty("body");
        Assert.Equal(sale.InvoiceNumber, invoice.GetProperty("invoiceNumber").GetString());
        var line = Assert.Single(invoice.GetProperty("lines").EnumerateArray());
        Assert.Equal("Espresso", line.GetProperty("productName").GetString());
        Assert.Equal(2m, line.GetProperty("quantity").GetDecimal());

        await host.Send(new CloseShiftCommand(shift.ShiftId, 53.60m));
        await UntilAsync(async () => (await PushesAsync("shifts")).Length == 1 && (await PushesAsync("backups")).Length == 1);
        var pushed = Assert.Single(await PushesAsync("shifts")).GetProperty("body");
        Assert.Equal(shift.ShiftId, pushed.GetProperty("localShiftId").GetInt32());
        Assert.Equal(3.60m, pushed.GetProperty("totalSales").GetDecimal());
        Assert.Equal(1, pushed.GetProperty("salesCount").GetInt32());
        Assert.Equal($"shift-{shift.ShiftId}-close", Assert.Single(await PushesAsync("backups")).GetProperty("body").GetProperty("notes").GetString());
        Assert.Empty(host.Query(db => db.SyncQueueEntries.ToList()));
    }

    [Fact]
    public async Task Product_changed_in_the_back_office_is_pulled_on_the_hub_event_and_only_what_changed_is_applied()
    {
        using var host = new TestHost();
        await ActivateAsync(host);
        var watermark = await host.Setting("Products.LastSync");
        try
        {
            await StartSyncAsync(host);
            // A local difference on a product the back office did not change since the watermark.
            using (var scope = host.Services.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>();
                (await db.Products.SingleAsync(p => p.Name == "Croissant")).UnitPrice = 9.99m;
                await db.SaveChangesAsync();
            }

            (await Admin.PutAsJsonAsync($"{SyncUrl}/admin/products/1", new { name = "Espresso doppio", unitPrice = 2.10m })).EnsureSuccessStatusCode();
            await UntilAsync(() => Task.FromResult(host.Query(db => db.Products.Any(p => p.Name == "Espresso doppio"))));

            Assert.Equal(2.10m, host.Query(db => db.Products.Single(p => p.Id == 1).UnitPrice));
            Assert.Equal(9.99m, host.Query(db => db.Products.Single(p => p.Name == "Croissant").UnitPrice));
            Assert.True(string.CompareOrdinal(await host.Setting("Products.LastSync"), watermark) > 0);
        }
        finally
        {
            await CompositionRoot.StopBackgroundServicesAsync(host.Services);
        }
    }

    [Fact]
    public async Task Category_and_cart_total_promotions_pulled_from_the_back_office_apply_to_a_sale_cart()
    {
        using var host = new TestHost();
        await ActivateAsync(host);
        SyncPromotionDto Promotion(int id, string name, string type, SyncPromotionConditionDto condition) =>
            new(id, name, type, "Percentage", 10m, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(7), true, DateTime.UtcNow, [condition]);
        (await Admin.PutAsJsonAsync($"{SyncUrl}/admin/promotions",
            Promotion(2, "Drinks -10%", "CategoryDiscount", new(2, "CategoryIds", 1, null, null, null)))).EnsureSuccessStatusCode();
        (await Admin.PutAsJsonAsync($"{SyncUrl}/admin/promotions",
            Promotion(3, "Big cart -10%", "GlobalDiscount", new(3, "ProductIds", null, null, null, 5m)))).EnsureSuccessStatusCode();
        (await Admin.PutAsJsonAsync($"{SyncUrl}/admin/promotions",
            Promotion(4, "Bakery 2+1", "NxM", new(4, "CategoryIds", 2, 2, 1, null)))).EnsureSuccessStatusCode();
        await host.Services.GetRequiredService<ICatalogSyncService>().HandleCatalogChangedAsync(["promotions"]);

        var pos = new PosProductGridPageViewModel(host.Services, 1);
        await pos.Loaded;
        var espresso = pos.Products.Single(p => p.ProductName == "Espresso");
        pos.SelectProductCommand.Execute(espresso);
        Assert.Equal([("Drinks -10%", 0.18m)], pos.AppliedPromotions.Select(a => (a.PromotionName, a.AppliedDiscountAmount)));
        pos.SelectProductCommand.Execute(espresso);
        pos.SelectProductCommand.Execute(espresso);
        Assert.Equal([("Drinks -10%", 0.54m), ("Big cart -10%", 0.54m)],
            pos.AppliedPromotions.Select(a => (a.PromotionName, a.AppliedDiscountAmount)));

        // A buy-2-get-1 on the Bakery category gives the third Croissant free.
        var croissant = pos.Products.Single(p => p.ProductName == "Croissant");
        for (var i = 0; i < 3; i++) pos.SelectProductCommand.Execute(croissant);
        Assert.Equal(1.50m, pos.AppliedPromotions.Single(a => a.PromotionName == "Bakery 2+1").AppliedDiscountAmount);
    }

    [Fact]
    public async Task Blocked_device_is_told_so_and_stops_pushing()
    {
        using var host = new TestHost();
        await ActivateAsync(host);
        var shift = await host.Send(new OpenShiftCommand(1, 50m));
        try
        {
            var hub = await StartSyncAsync(host);
            var blocked = false;
            host.Services.GetRequiredService<IDeviceBlockedNotifier>().Blocked += () => blocked = true;

            await AdminPostAsync("/admin/device/blocked");
            await UntilAsync(() => Task.FromResult(blocked));
            Assert.Equal(SyncHubState.Blocked, hub.State);
            var monitor = host.Services.GetRequiredService<ISyncStatusMonitor>();
            await monitor.RefreshAsync();
            Assert.Equal(SyncStatus.Blocked, monitor.Current.Status);
            Assert.Equal("This device is blocked by the back office.", monitor.Current.Message);

            await SellEspressoAsync(host, shift.ShiftId);
            await UntilAsync(() => Task.FromResult(host.Query(db => db.SyncQueueEntries.Any())));
            Assert.Equal("InvoiceUpload", host.Query(db => db.SyncQueueEntries.Single().Kind));
            Assert.Null(host.Query(db => db.FiscalInvoices.Single().SyncedAt));
            Assert.Empty(await PushesAsync("invoices"));
        }
        finally
        {
            await CompositionRoot.StopBackgroundServicesAsync(host.Services);
        }
    }

    [Fact]
    public async Task Unchain_clears_the_sync_keys_and_the_catalogue_is_editable_again()
    {
        using var host = new TestHost();
        var section = await ActivateAsync(host);

        section.ShowUnchainConfirmCommand.Execute(null);
        Assert.True(section.IsUnchainConfirmVisible);
        await section.ConfirmUnchainCommand.ExecuteAsync(null);

        Assert.False(section.IsActivated);
        Assert.False(section.IsStatusError);
        foreach (var key in UnchainFromSyncHandler.Keys)
            Assert.Null(await host.Setting(key));
        Assert.True(await host.Services.GetRequiredService<ICatalogWritePolicy>().CanWriteCatalogAsync());
        Assert.Equal(SyncStatus.Disabled, host.Services.GetRequiredService<ISyncStatusMonitor>().Current.Status);
        // Local data stays.
        Assert.Equal(3, host.Query(db => db.Products.Count()));
    }

    [Fact]
    public async Task Device_retired_by_the_back_office_is_unchained_by_the_status_poll()
    {
        using var host = new TestHost();
        await ActivateAsync(host);
        await AdminPostAsync("/admin/device/retired");

        var monitor = host.Services.GetRequiredService<ISyncStatusMonitor>();
        await monitor.RefreshAsync();

        Assert.Equal(SyncStatus.Disabled, monitor.Current.Status);
        Assert.Contains("retired", monitor.Current.Message);
        Assert.Null(await host.Setting("Sync.ApiUrl"));
        Assert.Null(await host.Setting(SettingKeys.DeviceId));
    }
}
