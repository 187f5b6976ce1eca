using System.Text;
using FluentValidation;
using JalteTia.Application.Backup.Commands;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Fiscalization.Commands;
using JalteTia.Application.Receipts.Commands;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalteTia.Tests;

public class InfrastructureTests
{
    [Fact]
    public void Every_registered_service_resolves()
    {
        using var host = new TestHost();
        var collection = new ServiceCollection();
        collection.AddLogging();
        JalteTia.Application.DependencyInjection.AddApplicationLayer(collection);
        JalteTia.Infrastructure.DependencyInjection.AddInfrastructureLayer(collection);
        using var provider = collection.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
        using var scope = provider.CreateScope();
        foreach (var descriptor in collection.Where(d => !d.ServiceType.IsGenericTypeDefinition))
            Assert.NotNull(scope.ServiceProvider.GetService(descriptor.ServiceType));
    }

    /// <summary>Sells two products (tax labels A and B, 8.00) as cashier 1 through the cart and the SDC stand-in.</summary>
    internal static Task<(FiscalizeSaleResponse Response, FiscalInvoice Invoice)> SellAsync(TestHost host, params PaymentEntry[] payments) =>
        SellAsync(host, null, payments);

    /// <summary>The same sale, recorded in the shift <paramref name="shiftId"/>.</summary>
    internal static async Task<(FiscalizeSaleResponse Response, FiscalInvoice Invoice)> SellAsync(TestHost host, int? shiftId, params PaymentEntry[] payments)
    {
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>();
        var bread = new Product { Name = "Bread", UnitPrice = 3m, TaxLabel = "A", Unit = "kom", IsActive = true, CreatedAt = DateTime.UtcNow };
        var milk = new Product { Name = "Milk", UnitPrice = 2m, TaxLabel = "B", Unit = "l", IsActive = true, CreatedAt = DateTime.UtcNow };
        db.Products.AddRange(bread, milk);
        await db.SaveChangesAsync();

        var cart = scope.ServiceProvider.GetRequiredService<ICartService>();
        cart.NewCart(1);
        cart.AddItem(bread, 2m);
        cart.AddItem(milk);
        var response = await host.Send(new FiscalizeSaleCommand(1, "Ana", "", payments.Length > 0 ? payments.ToList() : [new PaymentEntry(PaymentType.Cash, 8m)], false, shiftId));
        Assert.True(response.Success, response.ErrorMessage);
        var invoice = await db.FiscalInvoices.AsNoTracking().SingleAsync(i => i.InvoiceNumber == response.InvoiceNumber);
        return (response, invoice);
    }

    [Fact]
    public async Task Fiscalized_sale_stores_what_the_device_signed()
    {
        using var host = new TestHost();
        await host.PointAtStandIns();

        var (response, invoice) = await SellAsync(host);

        Assert.True(response.Success, response.ErrorMessage);
        Assert.StartsWith("STNDIN01-STNDIN01-", invoice.InvoiceNumber);
        Assert.False(string.IsNullOrEmpty(invoice.InvoiceCounter));
        Assert.Equal(8m, invoice.TotalAmount);
        Assert.Contains(invoice.InvoiceNumber!, invoice.Journal);
        Assert.False(string.IsNullOrEmpty(invoice.VerificationQRCode));
    }

    [Fact]
    public async Task Receipt_reaches_printer_pdf_and_mail()
    {
        using var host = new TestHost();
        await host.PointAtStandIns(printers: true);
        var (_, invoice) = await SellAsync(host);

        var jobsBefore = StandIns.PrinterJobs(StandIns.PrinterPort).Length;
        var thermal = await host.Send(new PrintReceiptCommand(invoice.Id, ReceiptOutputType.ThermalPrint));
        Assert.True(thermal.Success, thermal.ErrorMessage);
        var jobs = await StandIns.WaitForFiles(() => StandIns.PrinterJobs(StandIns.PrinterPort), jobsBefore);
        var bytes = await File.ReadAllBytesAsync(jobs[^1]);
        Assert.Equal(new byte[] { 0x1B, 0x40 }, bytes[..2]);
        Assert.Contains(invoice.InvoiceNumber!, Encoding.Latin1.GetString(bytes));

        foreach (var type in new[] { ReceiptOutputType.SlipPdf, ReceiptOutputType.InvoicePdf })
        {
            var pdf = await host.Send(new PrintReceiptCommand(invoice.Id, type));
            Assert.True(pdf.Success, pdf.ErrorMessage);
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf.PdfBytes!, 0, 4));
            Assert.Contains(invoice.InvoiceNumber!, PdfText(pdf.PdfBytes!));
        }

        var mailsBefore = StandIns.Mails().Length;
        var mail = await host.Send(new PrintReceiptCommand(invoice.Id, ReceiptOutputType.EmailPdf, "buyer@example.test"));
        Assert.True(mail.Success, mail.ErrorMessage);
        var mails = await StandIns.WaitForFiles(StandIns.Mails, mailsBefore);
        var eml = await File.ReadAllTextAsync(mails[^1]);
        Assert.Contains("buyer@example.test", eml);
        Assert.Contains("application/pdf", eml);
    }

    [Fact]
    public async Task Backup_restores_with_the_phrase_and_refuses_another()
    {
        using var host = new TestHost();
        await host.SetSetting("Branding.CompanyName", "Before backup");
        var backupDir = Path.Combine(host.DataDir, "backups");
        var export = await host.Send(new ExportBackupCommand(backupDir));
        Assert.True(export.Success, export.ErrorMessage);
        Assert.DoesNotContain("Before backup", Encoding.Latin1.GetString(await File.ReadAllBytesAsync(export.FilePath!)));

        await host.SetSetting("Branding.CompanyName", "After backup");
        await Assert.ThrowsAsync<ValidationException>(() => host.Send(new RestoreBackupCommand(export.FilePath!, "restore")));

        var restored = await host.Send(new RestoreBackupCommand(export.FilePath!, "RESTORE"));
        Assert.True(restored.Success, restored.ErrorMessage);
        Assert.Equal("Before backup", await host.Setting("Branding.CompanyName"));
    }

    /// <summary>The text of every page of a PDF.</summary>
    internal static string PdfText(byte[] pdf)
    {
        using var document = UglyToad.PdfPig.PdfDocument.Open(pdf);
        return string.Join("\n", document.GetPages().Select(p => p.Text));
    }
}
