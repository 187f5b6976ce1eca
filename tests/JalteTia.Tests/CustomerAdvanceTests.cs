using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JalteTia.Application.Advance.Queries;
using JalteTia.Application.AdvanceReports.Queries;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Customers.Commands;
using JalteTia.Domain.Enums;
using JalteTia.ViewModels.Dialogs;
using JalteTia.ViewModels.Pages;
using JalteTia.Views.Dialogs;
using JalteTia.Views.Pages;
using Xunit;
using static JalteTia.Tests.TestHost;

namespace JalteTia.Tests;

/// <summary>
/// The customers page and the advance invoices page (SDC Pro gate: the stand-in answers "not Pro",
/// so the chain is driven from the first line behind the gate), with the advance reports.
/// </summary>
public class CustomerAdvanceTests
{
    private static async Task SaveCustomer(CustomerManagementPageViewModel page, bool business, string name, string taxId, string city = "")
    {
        if (business) page.SetBusinessTypeCommand.Execute(null); else page.SetIndividualTypeCommand.Execute(null);
        (page.FormName, page.FormTaxId, page.FormCity) = (name, taxId, city);
        await page.SaveCustomerCommand.ExecuteAsync(null);
    }

    [Fact]
    public async Task Customers_are_added_listed_by_tab_and_search_edited_and_a_taken_tax_id_is_refused()
    {
        using var host = new TestHost();
        var page = new CustomerManagementPageViewModel(host.Services);
        await Task.Delay(200);

        page.ShowAddFormCommand.Execute(null);
        await SaveCustomer(page, true, "Alfa d.o.o.", "101234567", "Beograd");
        page.ShowAddFormCommand.Execute(null);
        await SaveCustomer(page, false, "Petar Petrović", "");
        Assert.False(page.IsFormVisible);
        Assert.Equal(["Alfa d.o.o.", "Petar Petrović"], page.Customers.Select(c => c.Name));

        page.SelectTabCommand.Execute("Business");
        await Until(() => page.Customers.Count == 1);
        Assert.Equal(CustomerType.Business, page.Customers.Single().CustomerType);
        page.SelectTabCommand.Execute("All");
        page.SearchTerm = "petar";
        await Until(() => page.Customers.Count == 1 && page.Customers[0].CustomerType == CustomerType.Individual);

        page.SearchTerm = "";
        await Until(() => page.Customers.Count == 2);
        page.ShowEditFormCommand.Execute(page.Customers[0]);
        page.FormCity = "Novi Sad";
        await page.SaveCustomerCommand.ExecuteAsync(null);
        Assert.Equal("Customer updated", page.StatusMessage);
        Assert.Equal("Novi Sad", page.Customers.Single(c => c.Name == "Alfa d.o.o.").City);

        // A tax id already taken is refused with the validator's message, on create and on update.
        page.ShowAddFormCommand.Execute(null);
        await SaveCustomer(page, true, "Beta d.o.o.", "101234567");
        Assert.Equal("A customer with this Tax ID already exists", page.FormErrorMessage);
        Assert.True(page.IsFormVisible);
        page.ShowEditFormCommand.Execute(page.Customers.Single(c => c.Name == "Petar Petrović"));
        page.FormTaxId = "101234567";
        await page.SaveCustomerCommand.ExecuteAsync(null);
        Assert.Equal("Tax ID is already in use by another customer.", page.FormErrorMessage);
        Assert.Equal(2, page.Customers.Count);
    }

    private sealed record Chain(TestHost Host, string Anchor, int CashierId, int CustomerId);

    private static async Task<decimal> Outstanding(Chain chain) =>
        (await chain.Host.Send(new GetAdvanceCollectionDetailQuery(chain.Anchor))).Summary.AdvanceAmount;

    private static AdvanceLineViewModel Line(Chain chain, string name, string price)
    {
        var line = new AdvanceLineViewModel(chain.Host.Services, chain.CashierId) { AnchorInvoiceNumber = chain.Anchor };
        (line.LineName, line.LineUnitPrice, line.PaymentAmount) = (name, price, price);
        line.AddFreeTextLineCommand.Execute(null);
        line.AddPaymentCommand.Execute(null);
        return line;
    }

    /// <summary>Opens 300 for a business customer, adds a sale of 200 and a refund of 50, checking
    /// the outstanding amount after each signed step.</summary>
    private static async Task<Chain> OpenSaleRefundAsync(TestHost host)
    {
        await host.PointAtStandIns();
        var cashier = await host.Send(new CreateCashierCommand("Mara", "4711", CashierRole.Admin));
        var customer = await host.Send(new CreateCustomerCommand("Alfa d.o.o.", "101234567", null, CustomerType.Business, null, null, null, null, null));

        var open = new OpenAdvanceCollectionViewModel(host.Services, cashier.Id) { CustomerSearch = "alfa" };
        await open.SearchCustomerCommand.ExecuteAsync(null);
        open.PickCustomerCommand.Execute(open.CustomerResults.Single());
        (open.LineName, open.LineUnitPrice, open.PaymentAmount) = ("Kitchen deposit", "300", "300");
        open.AddFreeTextLineCommand.Execute(null);
        open.AddPaymentCommand.Execute(null);
        Assert.True(open.CanSubmit);
        var opened = await open.Submit();
        Assert.True(opened is not null, open.ErrorMessage);
        Assert.Contains("FISCAL INVOICE", opened.Journal);
        var chain = new Chain(host, opened.InvoiceNumber, cashier.Id, customer.CustomerId);
        Assert.Equal(300m, await Outstanding(chain));

        var sale = Line(chain, "Kitchen deposit 2", "200");
        Assert.True(await sale.SubmitSale() is not null, sale.ErrorMessage);
        Assert.Equal(500m, await Outstanding(chain));

        var refund = Line(chain, "Returned deposit", "50");
        refund.IsRefund = true;
        Assert.True(await refund.SubmitRefund() is { TotalAmount: 50m }, refund.ErrorMessage);
        Assert.Equal(450m, await Outstanding(chain));
        return chain;
    }

    /// <summary>Finalizes with a final invoice of 600: the advances (450) leave 150 to pay.</summary>
    private static async Task FinalizeAsync(Chain chain)
    {
        var recap = (await chain.Host.Send(new GetAdvanceCollectionDetailQuery(chain.Anchor))).SdcRecap;
        var final = new FinalizeAdvanceViewModel(chain.Host.Services, chain.CashierId)
        {
            AnchorInvoiceNumber = chain.Anchor,
            AdvanceSales = recap.TotalAdvanceSales,
            AdvanceRefunds = recap.TotalAdvanceRefunds,
            NetAdvances = recap.TotalAdvanceSales - recap.TotalAdvanceRefunds,
        };
        (final.LineName, final.LineUnitPrice, final.PaymentAmount) = ("Kitchen", "600", "150");
        final.AddFinalItemCommand.Execute(null);
        final.AddPaymentCommand.Execute(null);
        Assert.Equal(150m, final.Residual);
        Assert.True(final.CanSubmit);
        var response = await final.Submit();
        Assert.True(response is { FinalAmount: 600m, Residual: 150m }, final.ErrorMessage);
    }

    [AvaloniaFact]
    public async Task Advance_chain_open_sale_refund_finalize_keeps_the_outstanding_amount_and_closes()
    {
        using var host = new TestHost();
        var chain = await OpenSaleRefundAsync(host);

        var page = new AdvanceInvoicesPageViewModel(host.Services, chain.CashierId) { IsPro = true };
        await page.LoadAsync();
        var row = Assert.Single(page.Rows);
        Assert.Equal((chain.Anchor, "Alfa d.o.o.", 450m, (DateTime?)null), (row.AnchorInvoiceNumber, row.CustomerName, row.AdvanceAmount, row.ClosedAt));
        page.SelectedRow = row;
        await Until(() => page.Detail is not null);
        Assert.Equal(3, page.Detail!.FullChain.Count);
        Assert.Equal((500m, 50m, false), (page.Detail.SdcRecap.TotalAdvanceSales, page.Detail.SdcRecap.TotalAdvanceRefunds, page.Detail.SdcRecap.IsClosed));
        Assert.True(page.AddAdvanceSaleCommand.CanExecute(null));

        // Each chain row has Reprint beside View; it reprints that invoice on the receipt printer.
        var window = new Window { Content = new AdvanceInvoicesPageView { DataContext = page }, Width = 1400, Height = 900 };
        window.Show();
        await Until(() => !page.IsPro);
        page.IsPro = true;
        Dispatcher.UIThread.RunJobs();
        var reprints = window.GetVisualDescendants().OfType<Button>().Where(b => b.Command == page.ReprintCommand).ToList();
        Assert.Equal(page.Detail.FullChain.Select(c => c.InvoiceNumber), reprints.Select(b => b.CommandParameter));
        await host.PointAtStandIns(printers: true);
        var before = StandIns.PrinterJobs(StandIns.PrinterPort).Length;
        await page.ReprintCommand.ExecuteAsync(reprints[1].CommandParameter);
        Assert.Equal("Receipt reprinted", page.StatusMessage);
        var job = (await StandIns.WaitForFiles(() => StandIns.PrinterJobs(StandIns.PrinterPort), before))[^1];
        Assert.Contains(page.Detail.FullChain[1].InvoiceNumber!, Encoding.Latin1.GetString(await File.ReadAllBytesAsync(job)));
        window.Close();

        await FinalizeAsync(chain);
        var detail = await host.Send(new GetAdvanceCollectionDetailQuery(chain.Anchor));
        Assert.NotNull(detail.Summary.ClosedAt);
        Assert.Equal((true, 600m, 4), (detail.SdcRecap.IsClosed, detail.SdcRecap.FinalAmount, detail.FullChain.Count));

        await page.LoadAsync();
        Assert.Empty(page.Rows);
        page.IsClosedTab = true;
        await page.LoadAsync();
        var closed = Assert.Single(page.Rows);
        Assert.Equal(chain.Anchor, closed.AnchorInvoiceNumber);
        Assert.NotNull(closed.ClosedAt);

        // A closed chain takes no further sale, refund or final invoice.
        var more = Line(chain, "Late deposit", "10");
        Assert.Null(await more.SubmitSale());
        Assert.Contains("closed", more.ErrorMessage);
        Assert.Null(await more.SubmitRefund());
    }

    [Fact]
    public async Task Advance_reports_agree_with_the_chain_before_and_after_finalizing()
    {
        using var host = new TestHost();
        var chain = await OpenSaleRefundAsync(host);
        var today = DateTime.UtcNow.Date;

        var balance = Assert.Single(await host.Send(new GetOutstandingBalancesQuery()));
        Assert.Equal((chain.CustomerId, "Alfa d.o.o.", 1, 450m), (balance.CustomerId, balance.CustomerName, balance.AdvancesCount, balance.TotalBalanceDZD));
        var aging = await host.Send(new GetOpenCollectionsAgingQuery());
        Assert.Equal((1, 450m, 0), (aging.Count0To7, aging.Amount0To7, aging.Count8To30 + aging.Count31To90 + aging.CountOver90));
        Assert.Empty(await host.Send(new GetClosedCollectionsHistoryQuery()));

        await FinalizeAsync(chain);
        Assert.Empty(await host.Send(new GetOutstandingBalancesQuery()));
        Assert.Equal(0, (await host.Send(new GetOpenCollectionsAgingQuery())).Count0To7);
        var closed = Assert.Single(await host.Send(new GetClosedCollectionsHistoryQuery(today.AddDays(-1), today.AddDays(1))));
        Assert.Equal((chain.Anchor, "Alfa d.o.o.", 450m, 600m, 150m), (closed.AnchorInvoiceNumber, closed.CustomerName, closed.TotalAdvances, closed.FinalInvoiceAmount, closed.ResidualAtClose));

        var ledger = await host.Send(new GetPerCustomerAdvanceLedgerQuery(chain.CustomerId));
        Assert.Equal(4, ledger.Count);
        Assert.All(ledger, entry => Assert.Equal(chain.Anchor, entry.ChainId));
        Assert.Equal([300m, 200m, 50m, 600m], ledger.Select(e => e.TotalAmountDZD!.Value));
        Assert.Equal(50m, Assert.Single(ledger, e => e.CreditedAmountDZD is not null).CreditedAmountDZD);

        var activity = Assert.Single(await host.Send(new GetAdvanceActivityQuery(today, today.AddDays(1), AdvanceActivityGrain.Day)));
        Assert.Equal((2, 500m, 1, 600m, 1, 50m), (activity.IssuedCount, activity.IssuedAmount, activity.ConsumedCount, activity.ConsumedAmount, activity.CancelledCount, activity.CancelledAmount));
    }

    [AvaloniaFact]
    public async Task Page_shows_the_licence_missing_panel_when_the_SDC_is_not_Pro_and_the_dialogs_open()
    {
        using var host = new TestHost();
        await host.PointAtStandIns();
        var page = new AdvanceInvoicesPageViewModel(host.Services, 1);
        var view = new AdvanceInvoicesPageView { DataContext = page };
        var window = new Window { Content = view };
        window.Show();
        try
        {
            await page.InitializeAsync();
            Dispatcher.UIThread.RunJobs();
            Assert.False(page.IsPro);
            Assert.Empty(page.Rows);
            Assert.True(view.FindControl<Border>("LicenceMissingPanel")!.IsVisible);
            Assert.False(view.FindControl<ListBox>("ChainList")!.IsEffectivelyVisible);

            // Behind the gate the page's lists show and the panel hides.
            page.IsPro = true;
            Dispatcher.UIThread.RunJobs();
            Assert.False(view.FindControl<Border>("LicenceMissingPanel")!.IsVisible);

            Window[] dialogs =
            [
                new OpenAdvanceCollectionDialog { DataContext = new OpenAdvanceCollectionViewModel(host.Services, 1) },
                new AdvanceLineDialog { DataContext = new AdvanceLineViewModel(host.Services, 1) { IsRefund = true } },
                new FinalizeAdvanceDialog { DataContext = new FinalizeAdvanceViewModel(host.Services, 1) },
            ];
            foreach (var dialog in dialogs)
            {
                dialog.Show();
                Dispatcher.UIThread.RunJobs();
                Assert.Contains(dialog.GetLogicalDescendants().OfType<Button>(), b => b.Classes.Contains("primary") && !b.IsEnabled);
                dialog.Close();
            }
        }
        finally
        {
            window.Close();
        }
    }
}
