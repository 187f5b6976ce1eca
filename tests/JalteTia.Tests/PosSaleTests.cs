using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Fiscalization.Commands;
using JalteTia.Application.Products.Commands;
using JalteTia.Application.Proforma.Commands;
using JalteTia.Application.Shifts.Commands;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Infrastructure.Persistence;
using JalteTia.ViewModels.Pages;
using JalteTia.Views;
using JalteTia.Views.Pages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalteTia.Tests;

/// <summary>The POS sale screen (PosProductGridPageViewModel) against the SDC stand-in.</summary>
public class PosSaleTests
{
    private const string ManagerPin = "4711";

    private sealed record Sale(TestHost Host, PosProductGridPageViewModel Page, int CashierId, int ShiftId);

    /// <summary>An admin with an open shift, Cola 2.50 (label A, stock tracked) and Bread 1.20 (label B).</summary>
    private static async Task<Sale> OpenSaleAsync(TestHost host, Action<JalteTiaDbContext>? seed = null)
    {
        await host.PointAtStandIns();
        var manager = await host.Send(new CreateCashierCommand("Mara", ManagerPin, CashierRole.Admin));
        var shift = await host.Send(new OpenShiftCommand(manager.Id, 100m));
        var category = await host.Send(new CreateCategoryCommand("Food", null, 1));
        await host.Send(new CreateProductCommand("Cola", "5901234123457", null, 2.50m, "A", "kom", category.Id, true, 0m, null));
        await host.Send(new CreateProductCommand("Bread", null, null, 1.20m, "B", "kom", category.Id, false, 0m, null));
        if (seed is not null)
        {
            using var scope = host.Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>();
            seed(db);
            await db.SaveChangesAsync();
        }

        var page = new PosProductGridPageViewModel(host.Services, manager.Id);
        await page.Loaded;
        return new Sale(host, page, manager.Id, shift.ShiftId);
    }

    private static void Add(PosProductGridPageViewModel page, string name) =>
        page.SelectProductCommand.Execute(page.Products.Single(p => p.ProductName == name));

    [Fact]
    public async Task Two_lines_with_split_payment_are_fiscalized_and_stored_with_the_device_number()
    {
        using var host = new TestHost();
        var (_, page, cashierId, shiftId) = await OpenSaleAsync(host);
        Add(page, "Cola");
        Add(page, "Bread");
        page.IncrementCartItemCommand.Execute(page.CartLines[0]);
        Assert.Equal(6.20m, page.Total);

        page.ShowPaymentCommand.Execute(null);
        page.PaymentRows[0].Amount = 4m;
        await page.PayCommand.ExecuteAsync(null);
        Assert.Contains("short", page.PaymentErrorMessage);
        Assert.Null(page.LastReceipt);

        page.AddPaymentRowCommand.Execute(null);
        Assert.Equal(2.20m, page.PaymentRows[1].Amount);
        Assert.Equal(PaymentType.Card, page.PaymentRows[1].Method);
        await page.PayCommand.ExecuteAsync(null);

        var receipt = page.LastReceipt!;
        Assert.StartsWith("STNDIN01-", receipt.InvoiceNumber);
        Assert.Contains("Cola (A)", receipt.Journal);
        Assert.True(page.IsCartEmpty);
        var sale = host.Query(db => db.Sales.Include(s => s.Items).Include(s => s.Payments).Single());
        var invoice = host.Query(db => db.FiscalInvoices.Single());
        Assert.Equal(receipt.FiscalInvoiceId, invoice.Id);
        Assert.Equal(receipt.InvoiceNumber, invoice.InvoiceNumber);
        Assert.Equal(6.20m, invoice.TotalAmount);
        Assert.Equal(sale.Id, invoice.SaleId);
        Assert.Equal((shiftId, cashierId, 6.20m), (sale.ShiftId!.Value, sale.CashierId, sale.Total));
        Assert.Equal([(PaymentType.Cash, 4m), (PaymentType.Card, 2.20m)], sale.Payments.Select(p => (p.PaymentType, p.Amount)));
        Assert.Equal([true, false], sale.Items.OrderBy(i => i.SortOrder).Select(i => i.StockTracked));
    }

    [Fact]
    public async Task Cash_above_the_total_is_accepted_and_the_overpayment_is_change()
    {
        using var host = new TestHost();
        var (_, page, _, _) = await OpenSaleAsync(host);
        Add(page, "Cola");

        page.ShowPaymentCommand.Execute(null);
        page.PaymentRows[0].Amount = 10m;
        Assert.Equal(7.50m, page.ChangeAmount);
        await page.PayCommand.ExecuteAsync(null);

        Assert.Null(page.PaymentErrorMessage);
        Assert.Contains("Change: 7.50", page.StatusMessage);
        // No printer is set up: the failed print is shown and the sale stays done.
        Assert.Contains("Receipt not printed", page.StatusMessage);
        Assert.NotNull(page.LastReceipt);
        Assert.Equal(2.50m, host.Query(db => db.SalePayments.Single().Amount));
    }

    [Fact]
    public async Task Sale_prints_its_thermal_receipt_as_it_completes()
    {
        using var host = new TestHost();
        var (_, page, _, _) = await OpenSaleAsync(host);
        await host.PointAtStandIns(printers: true);
        var before = StandIns.PrinterJobs(StandIns.PrinterPort).Length;
        Add(page, "Cola");
        page.ShowPaymentCommand.Execute(null);
        await page.PayCommand.ExecuteAsync(null);

        var jobs = await StandIns.WaitForFiles(() => StandIns.PrinterJobs(StandIns.PrinterPort), before);
        Assert.Contains(page.LastReceipt!.InvoiceNumber, System.Text.Encoding.Latin1.GetString(await File.ReadAllBytesAsync(jobs[^1])));
        Assert.DoesNotContain("not printed", page.StatusMessage);
    }

    private static void SeedColaPromotion(JalteTiaDbContext db) => db.Promotions.Add(new Promotion
    {
        Name = "Cola -10%",
        Type = PromotionType.ProductDiscount,
        Value = 10m,
        ValidFrom = DateTime.Now.AddDays(-1),
        ValidTo = DateTime.Now.AddDays(1),
        Conditions = { new PromotionCondition { TargetType = PromotionTargetType.Product, TargetId = 1 } },
    });

    /// <summary>The (unit price, quantity, amount) of the "unit price x quantity   amount" lines of a device journal.</summary>
    private static (decimal, decimal, decimal)[] SignedLines(string? journal) => journal!.Split('\n')
        .Where(l => l.StartsWith("  ") && l.Contains(" x "))
        .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(n => decimal.TryParse(n, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0m).ToArray())
        .Select(n => (n[0], n[2], n[3])).ToArray();

    [Fact]
    public async Task Refund_and_cancel_of_discounted_sales_sign_the_lines_and_total_the_sale_signed()
    {
        using var host = new TestHost();
        var (_, page, cashierId, _) = await OpenSaleAsync(host, SeedColaPromotion);
        async Task<FiscalInvoice> PayAsync()
        {
            page.ShowPaymentCommand.Execute(null);
            await page.PayCommand.ExecuteAsync(null);
            return host.Query(db => db.FiscalInvoices.Single(f => f.Id == page.LastReceipt!.FiscalInvoiceId));
        }

        // A promotion sale: Cola 2 x 2.50 less 10 %, Bread 1.20.
        Add(page, "Cola");
        Add(page, "Cola");
        Add(page, "Bread");
        var promotionSale = await PayAsync();
        Assert.Equal(5.70m, promotionSale.TotalAmount);
        Assert.Equal(0.50m, host.Query(db => db.Sales.Single(s => s.Id == promotionSale.SaleId).DiscountTotal));
        var promotionDiscount = host.Query(db => db.SaleDiscounts.Single());
        Assert.Equal((DiscountType.FixedAmount, 0.50m), (promotionDiscount.DiscountType, promotionDiscount.Value));

        // A line-discount sale: Cola less 20 % on its line (it replaces the promotion), Bread.
        Add(page, "Cola");
        Add(page, "Bread");
        page.RequestLineDiscountCommand.Execute(page.CartLines[0]);
        page.DiscountPercentText = "20";
        await page.ApplyLineDiscountCommand.ExecuteAsync(null);
        page.ManagerPinDialog.Pin = ManagerPin;
        await page.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
        var lineDiscountSale = await PayAsync();
        Assert.Equal([(2.00m, 1m, 2.00m), (1.20m, 1m, 1.20m)], SignedLines(lineDiscountSale.Journal));

        var refundCommand = new RefundInvoiceCommand(promotionSale.InvoiceNumber!, cashierId, "Mara",
            [new PaymentEntry(PaymentType.Cash, 5.70m)]);
        var refund = await host.Send(refundCommand);
        Assert.True(refund.IsSuccess, refund.ErrorMessage);
        Assert.Equal(5.70m, refund.RefundAmount);
        Assert.Equal(SignedLines(promotionSale.Journal), SignedLines(refund.Journal));

        var cancelCommand = new CancelInvoiceCommand(lineDiscountSale.InvoiceNumber!, cashierId, "Mara");
        var cancel = await host.Send(cancelCommand);
        Assert.True(cancel.Success, cancel.ErrorMessage);
        Assert.Equal(SignedLines(lineDiscountSale.Journal), SignedLines(cancel.Journal));
        Assert.Equal(lineDiscountSale.TotalAmount, host.Query(db => db.FiscalInvoices.Single(f => f.InvoiceNumber == cancel.InvoiceNumber).TotalAmount));

        // A refund or cancel the device signed but the database lost is taken again from the
        // device on retry, not signed a second time.
        int Forget(string number, string original, InvoiceStatus status) => host.Query(db =>
        {
            db.FiscalInvoices.Remove(db.FiscalInvoices.Single(f => f.InvoiceNumber == number));
            db.FiscalInvoices.Single(f => f.InvoiceNumber == original).Status = status;
            return db.SaveChanges();
        });
        Forget(refund.InvoiceNumber!, promotionSale.InvoiceNumber!, InvoiceStatus.Signed);
        Assert.Equal(refund.InvoiceNumber, (await host.Send(refundCommand)).InvoiceNumber);
        Forget(cancel.InvoiceNumber!, lineDiscountSale.InvoiceNumber!, InvoiceStatus.Issued);
        Assert.Equal(cancel.InvoiceNumber, (await host.Send(cancelCommand)).InvoiceNumber);
    }

    [Fact]
    public async Task Applied_promotion_lowers_the_total_and_dismissing_it_with_a_manager_pin_restores_it()
    {
        using var host = new TestHost();
        var (_, page, _, _) = await OpenSaleAsync(host, SeedColaPromotion);
        Add(page, "Cola");
        Add(page, "Cola");

        var promotion = Assert.Single(page.AppliedPromotions);
        Assert.Equal(0.50m, promotion.AppliedDiscountAmount);
        Assert.Equal(4.50m, page.Total);

        page.DismissPromotionCommand.Execute(promotion);
        Assert.True(page.ManagerPinDialog.IsOpen);
        page.ManagerPinDialog.Pin = ManagerPin;
        await page.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
        await page.LastDismissal;

        Assert.Empty(page.AppliedPromotions);
        Assert.Equal(5.00m, page.Total);
        Add(page, "Cola");
        Assert.Equal(7.50m, page.Total);
    }

    [Fact]
    public async Task Line_discount_above_the_threshold_waits_for_a_manager_pin_and_a_wrong_pin_leaves_it_off()
    {
        using var host = new TestHost();
        var (_, page, _, _) = await OpenSaleAsync(host);
        await host.SetSetting("BusinessRules.ManagerDiscountThreshold", "10");
        Add(page, "Cola");

        async Task Discount(string percent)
        {
            page.RequestLineDiscountCommand.Execute(page.CartLines[0]);
            page.DiscountPercentText = percent;
            await page.ApplyLineDiscountCommand.ExecuteAsync(null);
        }

        await Discount("20");
        Assert.True(page.ManagerPinDialog.IsOpen);
        page.ManagerPinDialog.Pin = "0000";
        await page.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
        Assert.NotNull(page.ManagerPinDialog.ErrorMessage);
        page.ManagerPinDialog.CancelCommand.Execute(null);
        Assert.False(page.CartLines[0].HasDiscount);
        Assert.Equal(2.50m, page.Total);

        await Discount("5");
        Assert.False(page.ManagerPinDialog.IsOpen);
        Assert.Equal(2.38m, page.Total);

        await Discount("20");
        page.ManagerPinDialog.Pin = ManagerPin;
        await page.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
        Assert.Equal("-20%", page.CartLines[0].DiscountText);
        Assert.Equal(2.00m, page.Total);
    }

    [Fact]
    public async Task Parked_cart_restores_its_lines_and_parks_the_cart_in_progress()
    {
        using var host = new TestHost();
        var (_, page, _, _) = await OpenSaleAsync(host);
        Add(page, "Cola");
        Add(page, "Bread");
        await page.ParkCartCommand.ExecuteAsync(null);
        Assert.True(page.IsCartEmpty);
        var parked = Assert.Single(page.ParkedCarts);
        Assert.Equal((2, 3.70m), (parked.ItemCount, parked.Total));

        Add(page, "Bread");
        await page.RestoreParkedCartCommand.ExecuteAsync(parked);

        Assert.Equal(["Cola", "Bread"], page.CartLines.Select(l => l.ProductName));
        Assert.Equal(3.70m, page.Total);
        Assert.Equal(1.20m, Assert.Single(page.ParkedCarts).Total);
    }

    [Fact]
    public async Task Proforma_of_an_open_order_is_signed_as_a_proforma_and_stored()
    {
        using var host = new TestHost();
        var (_, _, cashierId, _) = await OpenSaleAsync(host);
        var orderId = host.Query(db =>
        {
            var floor = new Floor { Name = "Hall" };
            db.Floors.Add(floor);
            db.SaveChanges();
            var table = new Table { FloorId = floor.Id, Name = "T1", Seats = 2 };
            db.Tables.Add(table);
            db.SaveChanges();
            var order = new Order { TableId = table.Id, CashierId = cashierId, Status = OrderStatus.Open, CreatedAt = DateTime.UtcNow };
            order.Items.Add(new OrderItem { ProductId = 1, ProductName = "Cola", TaxLabel = "A", UnitPrice = 2.50m, Quantity = 2, AddedById = cashierId });
            db.Orders.Add(order);
            db.SaveChanges();
            return order.Id;
        });

        var proforma = await host.Send(new IssueProformaCommand(orderId, cashierId));

        Assert.Contains("THIS IS NOT A FISCAL INVOICE", proforma.Journal);
        Assert.Equal("Table: T1 · Waiter: Mara · Proforma #1", proforma.FooterText);
        Assert.Equal(5.00m, proforma.TotalAmount);
        var stored = host.Query(db => db.FiscalInvoices.Single(f => f.Id == proforma.FiscalInvoiceId));
        Assert.Equal((InvoiceType.Proforma, orderId, proforma.InvoiceNumber), (stored.InvoiceType, stored.OrderId!.Value, stored.InvoiceNumber));
    }

    [AvaloniaFact]
    public async Task Manager_with_an_eight_digit_pin_approves_a_line_discount_in_the_overlay()
    {
        using var host = new TestHost();
        var (_, page, _, _) = await OpenSaleAsync(host);
        await host.Send(new CreateCashierCommand("Goran", "87654321", CashierRole.Admin));
        Add(page, "Cola");
        page.RequestLineDiscountCommand.Execute(page.CartLines[0]);
        page.DiscountPercentText = "20";
        await page.ApplyLineDiscountCommand.ExecuteAsync(null);
        var window = new Window { Content = new PosProductGridPageView { DataContext = page }, Width = 1400, Height = 900 };
        window.Show();
        try
        {
            Dispatcher.UIThread.RunJobs();
            var pinBox = window.GetVisualDescendants().OfType<ManagerPinDialogView>().Single()
                .GetVisualDescendants().OfType<TextBox>().Single();
            pinBox.Focus();
            window.KeyTextInput("87654321");
            await page.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
            Assert.False(page.ManagerPinDialog.IsOpen, page.ManagerPinDialog.ErrorMessage);
            Assert.Equal("Goran", page.ManagerPinDialog.LastVerifiedManagerName);
            Assert.Equal(2.00m, page.CartLines[0].LineTotal);
        }
        finally
        {
            window.Close();
            page.Detach();
        }
    }

    [AvaloniaFact]
    public async Task Sale_page_opens_headless_with_its_templates()
    {
        using var host = new TestHost();
        var (_, page, _, _) = await OpenSaleAsync(host);
        Add(page, "Cola");
        page.ShowPaymentCommand.Execute(null);
        page.AddPaymentRowCommand.Execute(null);
        var view = new PosProductGridPageView { DataContext = page };
        var window = new Window { Content = view, Width = 1400, Height = 900 };
        window.Show();
        try
        {
            Dispatcher.UIThread.RunJobs();
            List<Button> Buttons() => view.GetVisualDescendants().OfType<Button>().ToList();

            // A product card adds its product; the cart line and payment row templates carry their commands.
            var card = Buttons().Single(b => b.DataContext is PosProductItem { ProductName: "Bread" });
            card.Command!.Execute(card.CommandParameter);
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(["Cola", "Bread"], page.CartLines.Select(l => l.ProductName));
            Assert.Equal(2, Buttons().Count(b => b.Command == page.IncrementCartItemCommand));
            Assert.Contains(Buttons(), b => b.Command == page.RequestLineDiscountCommand && b.CommandParameter is CartLineItem);
            var method = view.GetVisualDescendants().OfType<ComboBox>().Single(c => c.DataContext == page.PaymentRows[1]);
            Assert.Equal("Card", Assert.IsType<PaymentMethodOption>(method.SelectedItem).Label);
            Assert.Contains(Buttons(), b => b.Command == page.RemovePaymentRowCommand && b.CommandParameter == page.PaymentRows[1]);
        }
        finally
        {
            window.Close();
            page.Detach();
        }
    }
}
