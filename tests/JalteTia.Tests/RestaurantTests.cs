using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Products.Commands;
using JalteTia.Application.Products.Queries;
using JalteTia.Application.Restaurant.Queries;
using JalteTia.Application.Shifts.Commands;
using JalteTia.Domain.Enums;
using JalteTia.ViewModels.Pages;
using JalteTia.Views.Pages;
using Xunit;
using HotelCreateFloor = JalteTia.Application.Hotel.Commands.CreateFloorCommand;

namespace JalteTia.Tests;

/// <summary>
/// The restaurant tables page (RestaurantTablesPageViewModel), tried from the first line behind
/// the Pro "Restaurant" gate, against the SDC and kitchen printer stand-ins.
/// </summary>
public class RestaurantTests
{
    /// <summary>A waiter with an open shift, Soup 4.50 and Steak 12.00, the kitchen mapped to the
    /// printer stand-in, and floor "Terrace" with tables T1-T3 made through the page.</summary>
    private static async Task<(RestaurantTablesPageViewModel Page, int CashierId)> OpenAsync(TestHost host)
    {
        await host.PointAtStandIns(printers: true);
        var cashier = await host.Send(new CreateCashierCommand("Ana", "1357", CashierRole.Admin));
        await host.Send(new OpenShiftCommand(cashier.Id, 50m));
        var category = await host.Send(new CreateCategoryCommand("Kitchen", null, 1));
        await host.Send(new CreateProductCommand("Soup", null, null, 4.50m, "A", "kom", category.Id, false, 0m, null));
        await host.Send(new CreateProductCommand("Steak", null, null, 12.00m, "A", "kom", category.Id, false, 0m, null));
        await host.SetSetting("Kitchen.StationPrinterMap", $"{{\"Kitchen\":\"Network|127.0.0.1:{StandIns.KitchenPort}\"}}");

        var page = new RestaurantTablesPageViewModel(host.Services, cashier.Id);
        await page.Loaded;
        page.FloorName = "Terrace";
        await page.AddFloorCommand.ExecuteAsync(null);
        foreach (var name in new[] { "T1", "T2", "T3" })
        {
            page.TableName = name;
            page.TableSeats = 4;
            await page.AddTableCommand.ExecuteAsync(null);
        }
        Assert.Null(page.ErrorMessage);
        return (page, cashier.Id);
    }

    private static TableDto Table(RestaurantTablesPageViewModel page, string name) => page.Tables.Single(t => t.Name == name);

    private static async Task SelectAsync(RestaurantTablesPageViewModel page, string table) =>
        await page.SelectTableCommand.ExecuteAsync(Table(page, table));

    private static async Task OrderAsync(RestaurantTablesPageViewModel page, string table, params string[] products)
    {
        await SelectAsync(page, table);
        await page.OpenOrderCommand.ExecuteAsync(null);
        foreach (var product in products)
            await page.AddItemCommand.ExecuteAsync(page.Products.Single(p => p.Name == product));
        Assert.Null(page.ErrorMessage);
    }

    private static TableStatus StatusOf(TestHost host, string table) =>
        host.Query(db => db.Tables.Single(t => t.Name == table).Status);

    [Fact]
    public async Task Order_items_and_total_follow_add_change_and_remove()
    {
        using var host = new TestHost();
        var (page, _) = await OpenAsync(host);
        await OrderAsync(page, "T1", "Soup", "Steak", "Soup");

        Assert.Equal([("Soup", 2), ("Steak", 1)], page.OrderLines.Select(l => (l.ProductName, l.Quantity)));
        Assert.Equal(21.00m, page.OrderTotal);
        Assert.Equal(("occupied", 21.00m), (Table(page, "T1").Status, Table(page, "T1").ActiveOrderTotal));

        await page.IncrementLineCommand.ExecuteAsync(page.OrderLines[1]);
        Assert.Equal(33.00m, page.OrderTotal);
        await page.DecrementLineCommand.ExecuteAsync(page.OrderLines[0]);
        Assert.Equal(28.50m, page.OrderTotal);
        await page.RemoveLineCommand.ExecuteAsync(page.OrderLines[0]);
        Assert.Equal([("Steak", 2)], page.OrderLines.Select(l => (l.ProductName, l.Quantity)));
        Assert.Equal(24.00m, page.OrderTotal);

        // Down to zero the line goes; cancelling frees the table.
        await page.DecrementLineCommand.ExecuteAsync(page.OrderLines[0]);
        await page.DecrementLineCommand.ExecuteAsync(page.OrderLines[0]);
        Assert.Empty(page.OrderLines);
        await page.CancelOrderCommand.ExecuteAsync(null);
        Assert.False(page.HasOrder);
        Assert.Equal(TableStatus.Free, StatusOf(host, "T1"));
        Assert.Equal(OrderStatus.Cancelled, host.Query(db => db.Orders.Single().Status));
    }

    [Fact]
    public async Task A_new_item_and_a_plus_on_its_line_each_send_a_kitchen_ticket_to_the_station_printer()
    {
        using var host = new TestHost();
        var (page, _) = await OpenAsync(host);
        var before = StandIns.PrinterJobs(StandIns.KitchenPort).Length;

        await OrderAsync(page, "T1", "Steak");

        var jobs = await StandIns.WaitForFiles(() => StandIns.PrinterJobs(StandIns.KitchenPort), before);
        var ticket = Encoding.Latin1.GetString(File.ReadAllBytes(jobs[^1]));
        Assert.Contains("T1", ticket);
        Assert.Contains("1x Steak", ticket);
        Assert.True(host.Query(db => db.OrderItems.Single().PrintedToKitchen));

        await page.IncrementLineCommand.ExecuteAsync(page.OrderLines[0]);
        var more = await StandIns.WaitForFiles(() => StandIns.PrinterJobs(StandIns.KitchenPort), jobs.Length);
        Assert.Equal(jobs.Length + 1, more.Length);
        Assert.Contains("1x Steak", Encoding.Latin1.GetString(File.ReadAllBytes(more[^1])));
        Assert.Equal(2, page.OrderLines.Single().Quantity);
    }

    [Fact]
    public async Task Transfer_and_merge_move_the_order_and_the_table_states()
    {
        using var host = new TestHost();
        var (page, _) = await OpenAsync(host);
        await OrderAsync(page, "T1", "Soup");
        var orderId = page.CurrentOrderId;

        page.TargetTable = Table(page, "T2");
        await page.TransferCommand.ExecuteAsync(null);
        Assert.Equal(("T2", orderId), (page.SelectedTable?.Name, page.CurrentOrderId));
        Assert.Equal((TableStatus.Free, TableStatus.Occupied), (StatusOf(host, "T1"), StatusOf(host, "T2")));

        // An occupied table takes no transfer.
        await OrderAsync(page, "T3", "Steak");
        await SelectAsync(page, "T2");
        page.TargetTable = Table(page, "T3");
        await page.TransferCommand.ExecuteAsync(null);
        Assert.Equal("The target table is not available.", page.ErrorMessage);
        Assert.Equal(("T2", orderId), (page.SelectedTable?.Name, page.CurrentOrderId));

        // Merging T3 in moves its items onto T2's order; T3 then shows that order.
        page.TargetTable = Table(page, "T3");
        await page.MergeCommand.ExecuteAsync(null);
        Assert.Equal(["Soup", "Steak"], page.OrderLines.Select(l => l.ProductName));
        Assert.Equal(16.50m, page.OrderTotal);
        await SelectAsync(page, "T3");
        Assert.Equal(orderId, page.CurrentOrderId);
        Assert.Equal(1, host.Query(db => db.Orders.Count(o => o.Status == OrderStatus.Merged)));
        Assert.Equal("occupied", Table(page, "T3").Status);

        await page.UnmergeCommand.ExecuteAsync(null);
        Assert.Null(page.CurrentOrderId);
        Assert.Equal(TableStatus.Free, StatusOf(host, "T3"));
        Assert.True(host.Query(db => db.Tables.All(t => t.MergedWithTableId == null)));
    }

    [Fact]
    public async Task A_split_bill_adds_up_to_the_order_and_its_parts_are_paid_and_proformed_apart()
    {
        using var host = new TestHost();
        var (page, _) = await OpenAsync(host);
        await OrderAsync(page, "T1", "Soup", "Soup", "Steak");

        page.ShowSplitCommand.Execute(null);
        page.SplitLines.Single(l => l.Line.ProductName == "Steak").Group = 2;
        await page.ConfirmSplitCommand.ExecuteAsync(null);
        Assert.Equal([(1, 9.00m), (2, 12.00m)], page.SplitParts.Select(p => (p.GroupNumber, p.Total)));
        Assert.Equal(page.OrderTotal, page.SplitParts.Sum(p => p.Total));
        Assert.Equal(21.00m, host.Query(db => db.Sales.Where(s => s.OrderId != null).ToList().Sum(s => s.Total)));

        // Part 1 is fiscalized alone; the order keeps part 2 and the table stays taken.
        await page.PaySplitPartCommand.ExecuteAsync(page.SplitParts[0]);
        Assert.Equal(9.00m, page.PaymentTotal);
        await page.FiscalizeCommand.ExecuteAsync(null);
        await page.LastRefresh;
        Assert.True(page.IsPostFiscalVisible);
        Assert.Equal(9.00m, host.Query(db => db.FiscalInvoices.Single().TotalAmount));
        Assert.Equal(["Steak"], page.OrderLines.Select(l => l.ProductName));
        Assert.Equal(TableStatus.Occupied, StatusOf(host, "T1"));

        // The pro-forma covers what is left.
        page.ClosePostFiscalCommand.Execute(null);
        await page.IssueProformaCommand.ExecuteAsync(null);
        Assert.Null(page.ErrorMessage);
        Assert.True(page.IsPostFiscalProforma);
        Assert.Equal(12.00m, page.PostFiscalTotal);
        Assert.Equal("Table: T1 · Waiter: Ana · Proforma #1", page.PostFiscalPaymentSummary);
        Assert.Equal(InvoiceType.Proforma, host.Query(db => db.FiscalInvoices.OrderBy(f => f.Id).Last().InvoiceType));

        page.ClosePostFiscalCommand.Execute(null);
        await page.PaySplitPartCommand.ExecuteAsync(page.SplitParts.Single());
        await page.FiscalizeCommand.ExecuteAsync(null);
        await page.LastRefresh;
        Assert.False(page.HasOrder);
        Assert.Equal(TableStatus.Free, StatusOf(host, "T1"));
        Assert.Equal(OrderStatus.Closed, host.Query(db => db.Orders.Single().Status));
    }

    [Fact]
    public async Task Paying_fiscalizes_through_the_sdc_and_frees_the_merged_tables()
    {
        using var host = new TestHost();
        var (page, _) = await OpenAsync(host);
        await OrderAsync(page, "T1", "Soup", "Steak");
        page.TargetTable = Table(page, "T2");
        await page.MergeCommand.ExecuteAsync(null);

        await page.ShowPaymentCommand.ExecuteAsync(null);
        Assert.Equal(16.50m, page.PaymentTotal);
        page.PaymentRows[0].Amount = 10m;
        Assert.False(page.CanFiscalize);
        page.PaymentRows[0].Amount = 20m;
        Assert.Equal(3.50m, page.ChangeAmount);
        await page.FiscalizeCommand.ExecuteAsync(null);
        await page.LastRefresh;

        Assert.False(page.IsFiscalErrorVisible, page.FiscalErrorMessage);
        Assert.True(page.IsPostFiscalVisible);
        Assert.Equal(3.50m, page.PostFiscalChange);
        var invoice = host.Query(db => db.FiscalInvoices.Single());
        Assert.Equal((16.50m, InvoiceType.Normal, page.PostFiscalInvoiceNumber), (invoice.TotalAmount, invoice.InvoiceType, invoice.InvoiceNumber));
        Assert.Contains("Steak", invoice.Journal);
        Assert.Equal(OrderStatus.Closed, host.Query(db => db.Orders.Single().Status));
        Assert.True(host.Query(db => db.Tables.All(t => t.Status == TableStatus.Free && t.MergedWithTableId == null)));
        Assert.All(page.Tables, t => Assert.Equal("available", t.Status));
        Assert.False(page.HasOrder);
    }

    [Fact]
    public async Task A_table_with_no_seats_is_refused_and_each_module_creates_its_own_floor()
    {
        using var host = new TestHost();
        var (page, cashierId) = await OpenAsync(host);

        page.TableName = "T4";
        page.TableSeats = 0;
        await page.AddTableCommand.ExecuteAsync(null);
        Assert.Equal("'Seats' must be greater than '0'.", page.ErrorMessage);
        Assert.Equal(3, page.Tables.Count);

        await host.Send(new HotelCreateFloor("East wing", 0, 1, cashierId));
        Assert.Equal((1, 1), host.Query(db => (db.Floors.Count(), db.HotelFloors.Count())));
        Assert.Equal(["Terrace"], page.Floors.Select(f => f.Name));
    }

    [AvaloniaFact]
    public async Task Restaurant_page_opens_headless_with_its_templates()
    {
        using var host = new TestHost();
        var (page, _) = await OpenAsync(host);
        await OrderAsync(page, "T1", "Soup");
        await page.ShowPaymentCommand.ExecuteAsync(null);
        page.AddPaymentRowCommand.Execute(null);
        var view = new RestaurantTablesPageView { DataContext = page };
        var window = new Window { Content = view, Width = 1400, Height = 900 };
        window.Show();
        try
        {
            Dispatcher.UIThread.RunJobs();
            var buttons = view.GetVisualDescendants().OfType<Button>().ToList();
            Assert.Equal(3, buttons.Count(b => b.Command == page.SelectTableCommand && b.CommandParameter is TableDto));
            Assert.Contains(buttons, b => b.Command == page.AddItemCommand && b.CommandParameter is ProductDto);
            Assert.Contains(buttons, b => b.Command == page.IncrementLineCommand && b.CommandParameter == page.OrderLines[0]);
            Assert.Contains(buttons, b => b.Command == page.RemovePaymentRowCommand && b.CommandParameter == page.PaymentRows[1]);
            var method = view.GetVisualDescendants().OfType<ComboBox>().Single(c => c.DataContext == page.PaymentRows[1]);
            Assert.Equal("Card", Assert.IsType<PaymentMethodOption>(method.SelectedItem).Label);
        }
        finally
        {
            window.Close();
        }
    }
}
