using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Fiscalization.Commands;
using JalteTia.Application.Shifts.Commands;
using JalteTia.Application.Shifts.Queries;
using JalteTia.Domain.Enums;
using JalteTia.Infrastructure.Persistence;
using JalteTia.ViewModels.Pages;
using JalteTia.Views;
using JalteTia.Views.Pages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalteTia.Tests;

/// <summary>The shift page (open, X-report, cash in/out, close) and the shift history page.</summary>
public class ShiftPageTests
{
    private const string ManagerPin = "4711";

    [Fact]
    public async Task X_report_expected_cash_is_float_plus_cash_sales_plus_cash_in_minus_cash_out()
    {
        using var host = new TestHost();
        await host.PointAtStandIns();
        var (page, managerId) = await OpenShiftAsync(host, "100");
        var shiftId = (await host.Send(new GetCurrentShiftQuery(managerId)))!.ShiftId;

        // The helper sells as cashier 1: the manager, the first cashier of the fresh database.
        await InfrastructureTests.SellAsync(host, shiftId, new PaymentEntry(PaymentType.Cash, 8m));
        await InfrastructureTests.SellAsync(host, shiftId, new PaymentEntry(PaymentType.Card, 8m));
        await RecordMovementAsync(page, page.CashInCommand, "20", "float top-up");
        await RecordMovementAsync(page, page.CashOutCommand, "10", "supplier");
        await page.LoadAsync();

        Assert.Equal(100m, page.OpeningFloat);
        Assert.Equal(8m, page.CashSales);
        Assert.Equal(20m, page.CashIn);
        Assert.Equal(10m, page.CashOut);
        Assert.Equal(118m, page.CashInDrawer);
        Assert.Equal(16m, page.TotalSales);
        Assert.Equal(2, page.NormalCount);
        Assert.Equal(2, page.CashMovements.Count);
        Assert.Equal(["Cash", "Card"], page.PaymentTypeTotals.Select(p => p.PaymentType).Order().Reverse());
    }

    [Fact]
    public async Task Cash_paid_back_by_a_refund_lowers_the_expected_cash_of_the_x_report_and_the_close()
    {
        using var host = new TestHost();
        await host.PointAtStandIns();
        await host.SetSetting(SettingKeys.BackupOnShiftClose, "false");
        var (page, managerId) = await OpenShiftAsync(host, "100");
        var shiftId = (await host.Send(new GetCurrentShiftQuery(managerId)))!.ShiftId;
        await InfrastructureTests.SellAsync(host, shiftId, new PaymentEntry(PaymentType.Cash, 8m));
        var (_, refunded) = await InfrastructureTests.SellAsync(host, shiftId, new PaymentEntry(PaymentType.Cash, 8m));
        var refund = await host.Send(new RefundInvoiceCommand(refunded.InvoiceNumber!, managerId, "Mara", [new PaymentEntry(PaymentType.Cash, 8m)]));
        Assert.True(refund.IsSuccess, refund.ErrorMessage);

        await page.LoadAsync();
        Assert.Equal((16m, 8m, 108m), (page.CashSales, page.CashRefunds, page.ExpectedCash));

        await page.BeginCloseShiftCommand.ExecuteAsync(null);
        page.CountedCashText = "108";
        await page.ConfirmCloseShiftCommand.ExecuteAsync(null);
        var shift = host.Query(db => db.Shifts.Single());
        Assert.Equal((108m, 0m), (shift.ExpectedCash, shift.Discrepancy));
    }

    [Fact]
    public async Task Closing_records_counted_cash_and_discrepancy_and_leaves_no_open_shift()
    {
        using var host = new TestHost();
        await host.SetSetting(SettingKeys.BackupOnShiftClose, "false");
        var (page, managerId) = await OpenShiftAsync(host, "100");
        await RecordMovementAsync(page, page.CashInCommand, "20", "float top-up");

        await page.BeginCloseShiftCommand.ExecuteAsync(null);
        Assert.True(page.HasCloseWarning);
        page.CountedCashText = "115";
        Assert.False(page.HasCloseWarning);
        Assert.Equal(-5m, page.Discrepancy);
        Assert.False(page.IsDiscrepancyPositive);
        await page.ConfirmCloseShiftCommand.ExecuteAsync(null);

        Assert.False(page.HasOpenShift);
        Assert.Null(await host.Send(new GetCurrentShiftQuery(managerId)));
        Assert.DoesNotContain("Backup", page.StatusMessage);
        using var scope = host.Services.CreateScope();
        var shift = await scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>().Shifts.SingleAsync();
        Assert.Equal(ShiftStatus.Closed, shift.Status);
        Assert.Equal(120m, shift.ExpectedCash);
        Assert.Equal(115m, shift.CountedCash);
        Assert.Equal(-5m, shift.Discrepancy);
    }

    [Fact]
    public async Task Backup_on_close_without_a_back_office_says_so_and_the_close_completes()
    {
        using var host = new TestHost();
        await host.SetSetting(SettingKeys.BackupOnShiftClose, "true");
        var (page, managerId) = await OpenShiftAsync(host, "50");

        await page.BeginCloseShiftCommand.ExecuteAsync(null);
        page.CountedCashText = "50";
        await page.ConfirmCloseShiftCommand.ExecuteAsync(null);

        Assert.Contains("no back office", page.StatusMessage);
        Assert.False(page.HasOpenShift);
        Assert.Null(await host.Send(new GetCurrentShiftQuery(managerId)));
    }

    [Fact]
    public async Task Cash_movement_without_a_reason_is_refused_with_the_validators_message()
    {
        using var host = new TestHost();
        var (page, _) = await OpenShiftAsync(host, "100");

        await RecordMovementAsync(page, page.CashOutCommand, "10", "", until: () => page.CashMovementError is not null);

        Assert.Equal("El motivo es obligatorio.", page.CashMovementError);
        Assert.True(page.IsCashMovementDialogOpen);
        await page.LoadAsync();
        Assert.Empty(page.CashMovements);
    }

    [Fact]
    public async Task History_pages_and_filters_by_close_date()
    {
        using var host = new TestHost();
        var manager = await host.Send(new CreateCashierCommand("Mara", ManagerPin, CashierRole.Admin));
        for (var i = 0; i < 21; i++)
        {
            var opened = await host.Send(new OpenShiftCommand(manager.Id, 10m));
            await host.Send(new CloseShiftCommand(opened.ShiftId, 10m + i));
        }
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>();
            var old = await db.Shifts.OrderBy(s => s.Id).FirstAsync();
            old.ClosedAt = DateTime.UtcNow.AddDays(-10);
            await db.SaveChangesAsync();
        }

        var page = new ShiftHistoryPageViewModel(host.Services, manager.Id);
        await page.Initialization;
        Assert.Equal((21, 2, 20), (page.TotalCount, page.TotalPages, page.Shifts.Count));
        Assert.True(page.CanGoNext);
        await page.NextPageCommand.ExecuteAsync(null);
        Assert.Equal((2, 1), (page.CurrentPage, page.Shifts.Count));
        Assert.False(page.CanGoNext);

        page.FilterDateFrom = DateTimeOffset.Now.AddDays(-11);
        page.FilterDateTo = DateTimeOffset.Now.AddDays(-9);
        await page.ApplyFiltersCommand.ExecuteAsync(null);
        Assert.Equal((1, 1), (page.CurrentPage, page.TotalCount));
        Assert.Equal(0m, page.Shifts.Single().Discrepancy);

        page.SelectShiftCommand.Execute(page.Shifts[0]);
        Assert.True(page.IsDetailVisible);
        page.CloseDetailCommand.Execute(null);
        await page.ClearFiltersCommand.ExecuteAsync(null);
        Assert.Equal(21, page.TotalCount);
    }

    [AvaloniaFact]
    public async Task Shift_page_is_built_in_code_and_shows_the_open_form_the_X_report_and_the_PIN_prompt()
    {
        using var host = new TestHost();
        var manager = await host.Send(new CreateCashierCommand("Mara", ManagerPin, CashierRole.Admin));
        var page = new ShiftSummaryPageViewModel(host.Services, manager.Id);
        var window = new Window { Content = new ShiftSummaryPageView { DataContext = page } };
        window.Show();
        await page.Initialization;
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(Shown(window), t => t.Text == "No shift is open");

        page.OpeningFloatText = "100";
        await page.OpenShiftCommand.ExecuteAsync(null);
        page.CashInCommand.Execute(null);
        page.RecordCashMovementCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain(Shown(window), t => t.Text == "No shift is open");
        Assert.Contains(Shown(window), t => t.Text == "Shift Summary (X-Report)");
        Assert.True(Assert.Single(window.GetVisualDescendants().OfType<ManagerPinDialogView>()).IsEffectivelyVisible);
        window.Close();

        var history = new ShiftHistoryPageViewModel(host.Services, manager.Id);
        var historyWindow = new Window { Content = new ShiftHistoryPageView { DataContext = history } };
        historyWindow.Show();
        await history.Initialization;
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(Shown(historyWindow), t => t.Text == "Page 1 of 1 (0 total)");
        historyWindow.Close();
    }

    private static IEnumerable<TextBlock> Shown(Window window) =>
        window.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible);

    /// <summary>An admin logs in and opens a shift with the given float on the shift page.</summary>
    private static async Task<(ShiftSummaryPageViewModel Page, int ManagerId)> OpenShiftAsync(TestHost host, string openingFloat)
    {
        var manager = await host.Send(new CreateCashierCommand("Mara", ManagerPin, CashierRole.Admin));
        var page = new ShiftSummaryPageViewModel(host.Services, manager.Id);
        await page.Initialization;
        Assert.False(page.HasOpenShift);
        page.OpeningFloatText = openingFloat;
        await page.OpenShiftCommand.ExecuteAsync(null);
        Assert.True(page.HasOpenShift, page.OpenShiftError);
        return (page, manager.Id);
    }

    /// <summary>Cash In / Cash Out, amount and reason, Record, then the manager's PIN.</summary>
    private static async Task RecordMovementAsync(ShiftSummaryPageViewModel page, CommunityToolkit.Mvvm.Input.IRelayCommand open,
        string amount, string reason, Func<bool>? until = null)
    {
        var before = page.CashMovements.Count;
        open.Execute(null);
        page.CashMovementAmount = amount;
        page.CashMovementReason = reason;
        page.RecordCashMovementCommand.Execute(null);
        Assert.True(page.ManagerPinDialog.IsOpen);
        Assert.False(page.IsCashMovementDialogOpen);
        page.ManagerPinDialog.Pin = ManagerPin;
        await page.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
        // The approved action runs on its own after the PIN closes the dialog.
        until ??= () => page.CashMovements.Count > before;
        for (var i = 0; i < 100 && !until(); i++) await Task.Delay(50);
        Assert.True(until(), page.CashMovementError);
    }
}
