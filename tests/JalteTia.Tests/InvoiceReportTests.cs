using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JalteTia.Application.Audit.Queries;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Fiscalization.Commands;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Infrastructure.Persistence;
using JalteTia.ViewModels.Pages;
using JalteTia.Views.Pages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalteTia.Tests;

/// <summary>The invoice history page (refund, cancel, copy) and the reports page, against the SDC stand-in.</summary>
public class InvoiceReportTests
{
    /// <summary>A cashier and three sales of 8.00 (two cash, one card); returns the cashier id and the invoices.</summary>
    private static async Task<(int CashierId, FiscalInvoice[] Invoices)> ThreeSalesAsync(TestHost host)
    {
        await host.PointAtStandIns();
        var cashier = await host.Send(new CreateCashierCommand("Mara", "4711", CashierRole.Admin));
        var invoices = new List<FiscalInvoice>();
        foreach (var type in new[] { PaymentType.Cash, PaymentType.Cash, PaymentType.Card })
            invoices.Add((await InfrastructureTests.SellAsync(host, new PaymentEntry(type, 8m))).Invoice);
        return (cashier.Id, invoices.ToArray());
    }

    /// <summary>The device's chain of documents that refer to <paramref name="original"/>.</summary>
    private static async Task<IReadOnlyList<SdcAdvanceCollectionEntry>> DeviceChainAsync(TestHost host, string original)
    {
        using var scope = host.Services.CreateScope();
        return (await scope.ServiceProvider.GetRequiredService<ISdcClient>().GetAdvanceChainAsync(original))!;
    }

    [Fact]
    public async Task History_filters_and_refunds_a_sale_through_the_device_and_offers_no_refund_of_a_refund()
    {
        using var host = new TestHost();
        var (cashierId, invoices) = await ThreeSalesAsync(host);
        var page = new InvoiceHistoryPageViewModel(host.Services, cashierId);
        await page.Initialization;
        Assert.Equal(3, page.Invoices.Count);

        var original = invoices[1];
        page.SearchTerm = original.InvoiceNumber!;
        await page.ApplyFiltersCommand.ExecuteAsync(null);
        var row = Assert.Single(page.Invoices);
        await page.ViewDetailCommand.ExecuteAsync(row);
        Assert.True(page.ShowRefundCommand.CanExecute(null));
        Assert.Equal(["Bread", "Milk"], page.DetailItems.Select(i => i.Name));

        page.ShowRefundCommand.Execute(null);
        Assert.Equal(8m, page.RefundAmount);
        page.RefundAmount = 5m;
        await page.ConfirmRefundCommand.ExecuteAsync(null);
        Assert.Contains("must match", page.ErrorMessage);
        Assert.Equal(3, host.Query(db => db.FiscalInvoices.Count()));
        Assert.Single(await DeviceChainAsync(host, original.InvoiceNumber!));

        page.RefundAmount = 8m;
        await page.ConfirmRefundCommand.ExecuteAsync(null);
        Assert.Null(page.ErrorMessage);
        var receipt = page.LastReceipt!;
        Assert.Equal("Refund", receipt.Title);
        Assert.Contains(original.InvoiceNumber!, receipt.Journal);
        Assert.NotNull(receipt.FiscalInvoiceId);
        Assert.Equal(InvoiceStatus.Refunded, page.SelectedInvoice!.Status);
        var refund = host.Query(db => db.FiscalInvoices.Single(f => f.InvoiceNumber == receipt.InvoiceNumber));
        Assert.Equal((TransactionType.Refund, original.InvoiceNumber, 8m), (refund.TransactionType, refund.ReferentDocumentNumber, refund.TotalAmount));
        var device = (await DeviceChainAsync(host, original.InvoiceNumber!)).Last();
        Assert.Equal((receipt.InvoiceNumber, original.InvoiceNumber, "Refund"), (device.InvoiceNumber, device.ReferentDocumentNumber, device.TransactionType));

        // The refunded original is not refunded twice.
        Assert.False(page.ShowRefundCommand.CanExecute(null));
        page.ShowRefundCommand.Execute(null);
        await page.ConfirmRefundCommand.ExecuteAsync(null);
        Assert.Contains("cannot be refunded", page.ErrorMessage);

        page.SearchTerm = "";
        page.SelectedTypeFilter = page.TypeFilters.Single(f => f.Label == "Refunds");
        await page.ApplyFiltersCommand.ExecuteAsync(null);
        Assert.Equal(receipt.InvoiceNumber, Assert.Single(page.Invoices).InvoiceNumber);

        // The refund document is offered neither Refund nor Cancel.
        await page.ViewDetailCommand.ExecuteAsync(page.Invoices[0]);
        Assert.False(page.CanRefundOrCancel);
        Assert.False(page.CancelInvoiceCommand.CanExecute(null));
    }

    [Fact]
    public async Task Cancel_and_fiscal_copy_are_signed_by_the_device_and_refer_to_the_original()
    {
        using var host = new TestHost();
        var (cashierId, invoices) = await ThreeSalesAsync(host);
        var page = new InvoiceHistoryPageViewModel(host.Services, cashierId);
        await page.Initialization;

        await page.ViewDetailCommand.ExecuteAsync(page.Invoices.Single(i => i.Id == invoices[0].Id));
        await page.FiscalCopyCommand.ExecuteAsync(null);
        Assert.Null(page.ErrorMessage);
        Assert.Equal("Fiscal copy", page.LastReceipt!.Title);
        Assert.Contains("COPY SALE", page.LastReceipt.Journal);
        // A copy of the card sale declares the card, as the original does.
        await page.ViewDetailCommand.ExecuteAsync(page.Invoices.Single(i => i.Id == invoices[2].Id));
        await page.FiscalCopyCommand.ExecuteAsync(null);
        Assert.Contains("Card:", page.LastReceipt!.Journal);
        await page.ViewDetailCommand.ExecuteAsync(page.Invoices.Single(i => i.Id == invoices[0].Id));

        await page.CancelInvoiceCommand.ExecuteAsync(null);
        Assert.Null(page.ErrorMessage);
        var cancellation = page.LastReceipt!;
        Assert.Equal("Cancellation", cancellation.Title);
        // The lines go out with their unit prices (Bread 3.00).
        Assert.Contains("3.00 x", cancellation.Journal);
        Assert.Equal(InvoiceStatus.Cancelled, page.SelectedInvoice!.Status);
        var device = (await DeviceChainAsync(host, invoices[0].InvoiceNumber!)).Last();
        Assert.Equal((cancellation.InvoiceNumber, invoices[0].InvoiceNumber, "Normal", "Refund", 8m),
            (device.InvoiceNumber, device.ReferentDocumentNumber, device.InvoiceType, device.TransactionType, device.TotalAmount));
        var stored = host.Query(db => db.FiscalInvoices.Single(f => f.InvoiceNumber == cancellation.InvoiceNumber));
        Assert.Equal((TransactionType.Refund, invoices[0].InvoiceNumber), (stored.TransactionType, stored.ReferentDocumentNumber));
    }

    /// <summary>Three sales today and one cash sale moved to yesterday; the second cash sale refunded.</summary>
    private static async Task<(TestHost Host, ReportsPageViewModel Page)> ReportPeriodAsync()
    {
        var host = new TestHost();
        var (cashierId, invoices) = await ThreeSalesAsync(host);
        var (_, old) = await InfrastructureTests.SellAsync(host, new PaymentEntry(PaymentType.Cash, 8m));
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>();
            var yesterday = DateTime.Today.AddDays(-1).AddHours(12);
            await db.FiscalInvoices.Where(f => f.Id == old.Id).ExecuteUpdateAsync(s => s.SetProperty(f => f.CreatedAt, yesterday));
            await db.Sales.Where(s => s.Id == old.SaleId).ExecuteUpdateAsync(s => s.SetProperty(x => x.CreatedAt, yesterday));
        }
        var refund = await host.Send(new RefundInvoiceCommand(invoices[1].InvoiceNumber!, cashierId, "Mara", [new PaymentEntry(PaymentType.Cash, 8m)]));
        Assert.True(refund.IsSuccess, refund.ErrorMessage);

        var page = new ReportsPageViewModel(host.Services, cashierId);
        await page.Initialization;
        return (host, page);
    }

    [Fact]
    public async Task Dashboard_and_payment_type_totals_equal_the_period_sales_and_exclude_other_days()
    {
        var (host, page) = await ReportPeriodAsync();
        using var _ = host;

        Assert.Equal((24m, 3, 8m, 1), (page.TotalRevenue, page.TotalInvoices, page.TotalRefunds, page.RefundCount));
        // The refunded sale no longer counts towards its payment type.
        Assert.Equal((8m, 8m, 50m, 50m), (page.CashSales, page.CardSales, page.CashPercentage, page.CardPercentage));
        Assert.Equal(["Cash 8", "Card 8"], page.RevenueByPaymentType.Select(p => $"{p.PaymentType} {p.TotalAmount:0.##}").Order().Reverse());
        Assert.Equal(["Bread 4 12", "Milk 2 4"], page.ProductsSales.Select(p => $"{p.ProductName} {p.QuantitySold:0.##} {p.Revenue:0.##}"));
        var day = Assert.Single(page.DailySummary);
        Assert.Equal((DateTime.Today, 4, 24m, 8m, 16m), (day.Date, day.InvoiceCount, day.Revenue, day.RefundTotal, day.NetRevenue));
        Assert.Equal([(InvoiceType.Normal, TransactionType.Sale, 3, 24m), (InvoiceType.Normal, TransactionType.Refund, 1, 8m)],
            page.InvoiceTypeBreakdown.Select(r => (r.InvoiceType, r.TransactionType, r.Count, r.TotalAmount)));

        // Yesterday alone holds only the moved sale.
        page.SelectPresetCommand.Execute("Custom");
        page.FromDate = page.ToDate = DateTime.Today.AddDays(-1);
        await page.LoadReportsCommand.ExecuteAsync(null);
        Assert.Equal((8m, 1, 8m, 0m, 0m), (page.TotalRevenue, page.TotalInvoices, page.CashSales, page.CardSales, page.TotalRefunds));
    }

    [Fact]
    public async Task Report_pdf_holds_the_period_totals()
    {
        var (host, page) = await ReportPeriodAsync();
        using var _ = host;

        await page.ExportPdfCommand.ExecuteAsync(null);
        Assert.Null(page.ExportErrorMessage);
        var text = InfrastructureTests.PdfText(page.LastExportPdf!);
        using var scope = host.Services.CreateScope();
        var formatting = scope.ServiceProvider.GetRequiredService<IFormattingService>();
        Assert.Contains($"Period: {DateTime.Today:dd/MM/yyyy}", text);
        Assert.Contains(formatting.FormatCurrency(24m), text);
        Assert.Contains($"{formatting.FormatCurrency(8m)} (1)", text);
        Assert.Contains("Bread", text);
    }

    [AvaloniaFact]
    public async Task Pages_show_invoice_cards_detail_lines_and_report_rows()
    {
        var (host, reports) = await ReportPeriodAsync();
        using var _ = host;
        var history = new InvoiceHistoryPageViewModel(host.Services, 1);
        await history.Initialization;
        await history.ViewDetailCommand.ExecuteAsync(history.Invoices.Last());
        reports.SelectTabCommand.Execute("Daily");

        foreach (var (view, expected) in new (Control, string[])[]
                 {
                     (new InvoiceHistoryPageView { DataContext = history }, [history.Invoices[0].InvoiceNumber, "Mara", "Tax: A", "8.00"]),
                     (new ReportsPageView { DataContext = reports }, ["Cash", "50.0%", "Bread", "4 sold", "16.00"]),
                 })
        {
            var window = new Window { Width = 1400, Height = 1000, Content = view };
            window.Show();
            Dispatcher.UIThread.RunJobs();
            var texts = view.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
            foreach (var text in expected) Assert.Contains(text, texts);
            window.Close();
        }
    }

    [Fact]
    public async Task Audit_log_lists_the_refund()
    {
        var (host, _) = await ReportPeriodAsync();
        using var _h = host;
        var refund = host.Query(db => db.FiscalInvoices.Single(f => f.TransactionType == TransactionType.Refund));

        var log = await host.Send(new GetAuditLogQuery(EventType: "RefundInvoice", EntityType: "FiscalInvoice"));

        var entry = Assert.Single(log.Items);
        Assert.Equal((refund.InvoiceNumber, "Mara"), (entry.EntityId, entry.CashierName));
        Assert.Contains(refund.ReferentDocumentNumber!, entry.Details);
    }
}
