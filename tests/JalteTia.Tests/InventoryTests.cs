using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Products.Commands;
using JalteTia.Application.Shifts.Commands;
using JalteTia.Domain.Enums;
using JalteTia.ViewModels.Pages;
using JalteTia.Views.Pages;
using Xunit;

namespace JalteTia.Tests;

/// <summary>
/// The inventory page (Pro module behind Inventory.ManagementEnabled), from the first line behind
/// the gate: its view model built over the program's services.
/// </summary>
public class InventoryTests
{
    private const int CashierId = 1;

    /// <summary>Tracked Flour (min 5), Sugar (min 5) and Salt (min 2); untracked Bag (min 5).</summary>
    private static async Task<InventoryManagementPageViewModel> InventoryPage(TestHost host)
    {
        var category = await host.Send(new CreateCategoryCommand("Dry goods", null, 1));
        await host.Send(new CreateProductCommand("Flour", null, null, 2m, "A", "kg", category.Id, true, 5m, null));
        await host.Send(new CreateProductCommand("Sugar", null, null, 3m, "A", "kg", category.Id, true, 5m, null));
        await host.Send(new CreateProductCommand("Salt", null, null, 1m, "A", "kom", category.Id, true, 2m, null));
        await host.Send(new CreateProductCommand("Bag", null, null, 0.1m, "A", "kom", category.Id, false, 5m, null));
        var page = new InventoryManagementPageViewModel(host.Services, CashierId);
        await page.Loading;
        return page;
    }

    private static StockRowItem Stock(InventoryManagementPageViewModel page, string name) =>
        page.StockItems.Single(s => s.Name == name);

    private static async Task Adjust(InventoryManagementPageViewModel page, string name, string quantity, string reason)
    {
        page.OpenAdjustFormCommand.Execute(Stock(page, name));
        page.AdjustQuantityText = quantity;
        page.AdjustReason = reason;
        await page.SaveAdjustmentCommand.ExecuteAsync(null);
    }

    [Fact]
    public async Task Receiving_a_purchase_order_raises_stock_and_marks_it_received()
    {
        using var host = new TestHost();
        var page = await InventoryPage(host);

        page.NewSupplierCommand.Execute(null);
        page.SupplierName = "Mlin d.o.o.";
        page.SupplierContactName = "Jana";
        await page.SaveSupplierCommand.ExecuteAsync(null);
        Assert.Equal("Jana", page.Suppliers.Single().ContactName);

        page.NewPurchaseOrderCommand.Execute(null);
        Assert.Equal("Mlin d.o.o.", page.SelectedSupplier?.Name);
        page.POLines[0].SelectedProduct = page.AvailableProducts.Single(p => p.Name == "Flour");
        page.POLines[0].OrderedQtyText = "10";
        page.POLines[0].UnitCostText = "1.20";
        page.AddPOLineCommand.Execute(null);
        page.POLines[1].SelectedProduct = page.AvailableProducts.Single(p => p.Name == "Sugar");
        page.POLines[1].OrderedQtyText = "4";
        await page.SavePurchaseOrderCommand.ExecuteAsync(null);
        var order = page.PurchaseOrders.Single();
        Assert.Equal((POStatus.Draft, 2), (order.Status, order.LineCount));

        // First delivery: all the flour, half the sugar.
        await page.ViewPODetailCommand.ExecuteAsync(order);
        page.StartReceiveCommand.Execute(null);
        page.ReceiveLines.Single(l => l.ProductName == "Sugar").ReceiveQtyText = "2";
        await page.ConfirmReceiveCommand.ExecuteAsync(null);
        Assert.Equal("Partial", page.PurchaseOrders.Single().StatusText);
        Assert.Equal((10m, 2m), (Stock(page, "Flour").CurrentStock, Stock(page, "Sugar").CurrentStock));

        // The rest: only the sugar is still due.
        await page.ViewPODetailCommand.ExecuteAsync(page.PurchaseOrders.Single());
        Assert.Equal(2m, page.ReceiveLines.Single().Remaining);
        await page.ConfirmReceiveCommand.ExecuteAsync(null);

        Assert.Equal(POStatus.Received, page.PurchaseOrders.Single().Status);
        Assert.Equal((10m, 4m), (Stock(page, "Flour").CurrentStock, Stock(page, "Sugar").CurrentStock));
        Assert.Equal(3, host.Query(db => db.StockMovements.Count(m => m.MovementType == MovementType.POReceived)));
        Assert.NotNull(host.Query(db => db.PurchaseOrders.Single().ReceivedAt));
    }

    [Fact]
    public async Task Stock_take_applies_the_counted_quantities_and_records_the_movements()
    {
        using var host = new TestHost();
        var page = await InventoryPage(host);
        await Adjust(page, "Flour", "12", "opening stock");
        await Adjust(page, "Sugar", "7", "opening stock");

        await page.StartStockTakeCommand.ExecuteAsync(null);
        Assert.Equal(["Flour", "Salt", "Sugar"], page.StockTakeLines.Select(l => l.ProductName));
        var flour = page.StockTakeLines.Single(l => l.ProductName == "Flour");
        Assert.Equal(("kg", 12m), (flour.Unit, flour.ExpectedQty));
        flour.CountedQty = 9m;
        Assert.Equal(-3m, flour.Variance);
        page.StockTakeLines.Single(l => l.ProductName == "Sugar").CountedQty = 7m;
        await page.ApplyStockTakeCommand.ExecuteAsync(null);

        Assert.False(page.IsStockTakeActive);
        Assert.Contains("1 product(s)", page.StockTakeMessage);
        Assert.Equal((9m, 7m, 0m), (Stock(page, "Flour").CurrentStock, Stock(page, "Sugar").CurrentStock, Stock(page, "Salt").CurrentStock));
        var movement = host.Query(db => db.StockMovements.Single(m => m.MovementType == MovementType.StockTake));
        Assert.Equal(-3m, movement.Quantity);

        // A negative count is refused with the validator's message, and nothing changes.
        await page.StartStockTakeCommand.ExecuteAsync(null);
        page.StockTakeLines[0].CountedQty = -1m;
        await page.ApplyStockTakeCommand.ExecuteAsync(null);
        Assert.Equal("La cantidad contada no puede ser negativa.", page.StockTakeMessage);
        Assert.True(page.IsStockTakeActive);
        Assert.Equal(1, host.Query(db => db.StockMovements.Count(m => m.MovementType == MovementType.StockTake)));
    }

    [Fact]
    public async Task Low_stock_lists_exactly_the_tracked_products_under_their_minimum()
    {
        using var host = new TestHost();
        var page = await InventoryPage(host);
        await Adjust(page, "Flour", "3", "delivery");
        await Adjust(page, "Sugar", "8", "delivery");
        await Adjust(page, "Salt", "1", "delivery");

        Assert.Equal(["Salt", "Flour"], page.LowStockItems.Select(l => l.Name));
        Assert.Equal((1, 0), (Stock(page, "Flour").Status, Stock(page, "Sugar").Status));
        Assert.DoesNotContain(page.StockItems, s => s.Name == "Bag");

        await Adjust(page, "Salt", "-1", "broken");
        Assert.Equal(2, Stock(page, "Salt").Status);
    }

    [Fact]
    public async Task Adjusting_without_a_reason_is_refused_with_the_validators_message()
    {
        using var host = new TestHost();
        var page = await InventoryPage(host);
        Assert.True(page.CanWriteCatalog);

        await Adjust(page, "Flour", "5", "");

        Assert.Equal("Se requiere un motivo para el ajuste", page.AdjustError);
        Assert.True(page.IsAdjustFormVisible);
        Assert.Equal(0m, Stock(page, "Flour").CurrentStock);
        Assert.Equal(0, host.Query(db => db.StockMovements.Count()));
    }

    [Fact]
    public async Task Catalog_owned_by_the_back_office_makes_adjusting_read_only()
    {
        using var host = new TestHost();
        await host.SetSetting("Sync.Enabled", "true");
        var page = await InventoryPage(host);

        Assert.False(page.CanWriteCatalog);
        Assert.False(page.OpenAdjustFormCommand.CanExecute(Stock(page, "Flour")));
    }

    [Fact]
    public async Task A_sale_reduces_tracked_stock_while_inventory_is_on()
    {
        using var host = new TestHost();
        await host.PointAtStandIns();
        await host.SetSetting(SettingKeys.InventoryEnabled, "true");
        var manager = await host.Send(new CreateCashierCommand("Mara", "4711", CashierRole.Admin));
        await host.Send(new OpenShiftCommand(manager.Id, 100m));
        var inventory = await InventoryPage(host);
        await Adjust(inventory, "Flour", "6", "opening stock");

        var pos = new PosProductGridPageViewModel(host.Services, manager.Id);
        await pos.Loaded;
        pos.SelectProductCommand.Execute(pos.Products.Single(p => p.ProductName == "Flour"));
        pos.SelectProductCommand.Execute(pos.Products.Single(p => p.ProductName == "Bag"));
        pos.ShowPaymentCommand.Execute(null);
        await pos.PayCommand.ExecuteAsync(null);
        Assert.NotNull(pos.LastReceipt);

        await inventory.LoadAsync();
        Assert.Equal(5m, Stock(inventory, "Flour").CurrentStock);
        var sale = host.Query(db => db.StockMovements.Single(m => m.MovementType == MovementType.Sale));
        Assert.Equal(-1m, sale.Quantity);
    }

    [AvaloniaFact]
    public async Task Inventory_page_shows_the_builder_rows_and_their_buttons_reach_the_page()
    {
        using var host = new TestHost();
        var page = await InventoryPage(host);
        await Adjust(page, "Flour", "3", "delivery");
        page.NewSupplierCommand.Execute(null);
        page.SupplierName = "Mlin";
        await page.SaveSupplierCommand.ExecuteAsync(null);
        page.NewPurchaseOrderCommand.Execute(null);
        page.POLines[0].SelectedProduct = page.AvailableProducts[0];
        page.POLines[0].OrderedQtyText = "2";
        await page.SavePurchaseOrderCommand.ExecuteAsync(null);
        await page.StartStockTakeCommand.ExecuteAsync(null);
        page.StockTakeLines.Single(l => l.ProductName == "Flour").CountedQty = 1m;

        var view = new InventoryManagementPageView { DataContext = page };
        var window = new Window { Content = view, Width = 1600, Height = 1000 };
        window.Show();
        try
        {
            foreach (var tab in new[] { "Orders", "Suppliers", "StockTake", "Stock" })
            {
                page.SelectTabCommand.Execute(tab);
                Dispatcher.UIThread.RunJobs();
            }
            var texts = view.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text).ToList();
            Assert.Contains("Flour", texts);
            Assert.Contains("3.00", texts);
            Assert.Contains("Low", texts);

            var buttons = view.GetVisualDescendants().OfType<Button>().ToList();
            var adjust = buttons.First(b => b.DataContext is StockRowItem { Name: "Flour" } && (string?)b.Content == "Adjust");
            Assert.Same(page.OpenAdjustFormCommand, adjust.Command);
            Assert.Same(page.ViewPODetailCommand, buttons.Single(b => b.DataContext is PurchaseOrderRowItem).Command);
            var edit = buttons.Single(b => b.DataContext is SupplierRowItem);
            Assert.Same(page.EditSupplierCommand, edit.Command);
            Assert.IsType<SupplierRowItem>(edit.CommandParameter);

            // The stock-take row: red variance shown for a shortfall, the plain one otherwise.
            var variance = view.GetVisualDescendants().OfType<TextBlock>()
                .Where(t => t.DataContext is StockTakeLine && t.Text == "-2.00").ToList();
            Assert.Equal([true, false], variance.Select(t => t.IsVisible));

            adjust.Command!.Execute(adjust.CommandParameter);
            Assert.Equal("Flour", page.AdjustProductName);
        }
        finally
        {
            window.Close();
        }
    }
}
