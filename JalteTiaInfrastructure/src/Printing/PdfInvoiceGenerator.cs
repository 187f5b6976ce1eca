/*
 * Builds three kinds of PDF with QuestPDF: a narrow slip from receipt data, an A4 invoice and an
 * A4 sales report. Each public method describes one page layout through nested lambdas, renders it
 * synchronously with GeneratePdf and wraps the bytes in an already completed Task. Every money
 * amount goes through the injected formatting service. Dates use fixed custom patterns. The static
 * constructor sets the QuestPDF license before any instance can render. The only state the methods
 * share is that formatting service, so calls do not depend on each other or on their order.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models.Receipts;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace JalteTia.Infrastructure.Printing;

public class PdfInvoiceGenerator : IPdfGenerator
{
    /// <summary>
    /// Assigned once in the constructor and used for every currency string in all three documents,
    /// including slip change, invoice lines and totals, and report figures.
    /// </summary>
    private readonly IFormattingService _formatting;

    /// <summary>
    /// A static constructor runs once, before the first instance is created, so the QuestPDF
    /// license setting is in place before any document is rendered.
    /// </summary>
    static PdfInvoiceGenerator()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    public PdfInvoiceGenerator(IFormattingService formatting)
    {
        _formatting = formatting;
    }

    /// <summary>
    /// Rendering happens synchronously inside this call, and the returned Task is already complete.
    /// A caller that awaits it still blocks for the whole layout and PDF generation.
    /// </summary>
    public Task<byte[]> GenerateSlipPdfAsync(ThermalReceiptData data)
    {
        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                // ContinuousSize fixes only the width, and the page height grows to fit the
                // content, so the whole slip comes out as one long page. For example, 80mm paper
                // less the two 5mm margins leaves 70mm for content.
                page.ContinuousSize(data.PaperWidthMm, Unit.Millimetre);
                page.MarginHorizontal(5, Unit.Millimetre);
                page.MarginVertical(5, Unit.Millimetre);

                // A monospaced font keeps the pre-aligned columns of the journal text lined up.
                // The same font is set again on the journal text items below.
                page.DefaultTextStyle(x => x.FontSize(8).FontFamily("Courier New"));

                // True only when the string is neither null nor empty. Whitespace still counts as
                // a QR and reaches the Base64 decode.
                var hasQr = !string.IsNullOrEmpty(data.QRCodeBase64);
                // The split is always computed, but its Head and Tail are read only when a QR is
                // present. Otherwise the journal is printed whole.
                var qrSplit = Application.Common.Helpers.JournalLayout
                    .SplitAtMarker(data.Journal);

                page.Content().Column(col =>
                {
                    // With a QR, only the head part comes before the image. Without one, the
                    // entire journal is a single text block.
                    col.Item().Text(hasQr ? qrSplit.Head : data.Journal)
                        .FontSize(8)
                        .FontFamily("Courier New");

                    // Convert.FromBase64String throws FormatException on text that is not valid
                    // Base64. That exception escapes this method directly, and no PDF is produced.
                    // The null-forgiving operator relies on hasQr having already ruled out null.
                    if (hasQr)
                    {
                        // The QR image is drawn at up to 150pt wide and centred. On narrow paper it
                        // shrinks to the usable width, which is the paper width less the two 5mm
                        // margins.
                        col.Item().PaddingTop(10).AlignCenter().MaxWidth(150)
                            .Image(Convert.FromBase64String(data.QRCodeBase64!));

                        // The tail is printed after the image only when the split left something
                        // there, so a journal whose content all falls in the head ends with the
                        // QR.
                        if (!string.IsNullOrEmpty(qrSplit.Tail))
                        {
                            col.Item().PaddingTop(6)
                                .Text(qrSplit.Tail)
                                .FontSize(8)
                                .FontFamily("Courier New");
                        }
                    }

                    // The footer block, with its divider, appears only if there is a discount
                    // summary, a payment summary or a positive change amount. A null, zero or
                    // negative ChangeAmount with both summaries empty leaves the slip ending at
                    // the journal or the QR.
                    if (!string.IsNullOrEmpty(data.DiscountSummary) ||
                        !string.IsNullOrEmpty(data.PaymentSummary) ||
                        (data.ChangeAmount.HasValue && data.ChangeAmount > 0))
                    {
                        // The divider is a literal run of box-drawing characters, so its length
                        // does not follow PaperWidthMm.
                        col.Item().PaddingTop(6)
                            .Text("─────────────────────────────────")
                            .FontSize(8);

                        if (!string.IsNullOrEmpty(data.DiscountSummary))
                        {
                            col.Item().Text(data.DiscountSummary).FontSize(8);
                        }

                        if (!string.IsNullOrEmpty(data.PaymentSummary))
                        {
                            col.Item().Text(data.PaymentSummary).FontSize(8);
                        }

                        // The same test as in the outer condition is repeated. Here the change
                        // line alone is printed bold and a point larger than the other slip text.
                        if (data.ChangeAmount.HasValue && data.ChangeAmount > 0)
                        {
                            col.Item().Text($"CHANGE DUE: {_formatting.FormatCurrency(data.ChangeAmount.Value)}")
                                .FontSize(9)
                                .Bold();
                        }
                    }
                });
            });
        });

        // Because the method is not async, any exception from layout or image decoding is thrown
        // by the call itself rather than stored in a faulted Task.
        return Task.FromResult(document.GeneratePdf());
    }

    /// <summary>
    /// Lays out an invoice on A4 in this order: a company header, invoice and buyer details, the
    /// line-item table, right-aligned totals, an optional payment section and an optional QR code.
    /// </summary>
    public Task<byte[]> GenerateInvoicePdfAsync(PdfInvoiceData data)
    {
        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                // QuestPDF measures in points by default, so this is a 40pt margin on all four
                // sides.
                page.Margin(40);
                page.DefaultTextStyle(x => x.FontSize(10));

                page.Content().Column(col =>
                {
                    // When no company name is supplied, the generic word INVOICE is used as the
                    // heading. Address and TIN lines are simply omitted when empty.
                    col.Item().Text(string.IsNullOrEmpty(data.CompanyName) ? "INVOICE" : data.CompanyName)
                        .Bold()
                        .FontSize(16);
                    if (!string.IsNullOrEmpty(data.CompanyAddress))
                        col.Item().Text(data.CompanyAddress).FontSize(9).FontColor(Colors.Grey.Darken1);
                    if (!string.IsNullOrEmpty(data.CompanyTin))
                        col.Item().Text("TIN: " + data.CompanyTin).FontSize(9).FontColor(Colors.Grey.Darken1);

                    col.Item().PaddingTop(12).LineHorizontal(1);

                    // The left column is relative and takes whatever width remains. The buyer
                    // block takes a fixed 120pt only when BuyerId is non-empty, and without it the
                    // left column spans the full row.
                    col.Item().PaddingTop(10).Row(row =>
                    {
                        row.RelativeItem().Column(left =>
                        {
                            left.Item().Text("INVOICE #" + data.InvoiceNumber).Bold().FontSize(13);
                            // In a .NET custom date format, "/" is replaced by the current
                            // culture's date separator, so the printed separator follows the
                            // thread culture. HH gives a 24-hour clock.
                            left.Item().PaddingTop(2).Text($"Date: {data.InvoiceDate:dd/MM/yyyy HH:mm}").FontSize(9);
                            left.Item().Text("Cashier: " + data.CashierName).FontSize(9);
                            if (!string.IsNullOrEmpty(data.InvoiceCounter))
                                left.Item().Text("Counter: " + data.InvoiceCounter).FontSize(8).FontColor(Colors.Grey.Darken1);
                        });
                        if (!string.IsNullOrEmpty(data.BuyerId))
                        {
                            row.ConstantItem(120).Column(right =>
                            {
                                right.Item().Text("Buyer").Bold().FontSize(9);
                                right.Item().Text("TIN: " + data.BuyerId).FontSize(9);
                            });
                        }
                    });

                    col.Item().PaddingTop(10).LineHorizontal(0.5f);

                    // Items must be non-null because Count is read directly. An empty list gives a
                    // grey placeholder line instead of an empty table.
                    if (data.Items.Count > 0)
                    {
                        col.Item().PaddingTop(8).Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                // The weights sum to 8 (0.8 + 4 + 0.8 + 1.2 + 1.2). The Item
                                // column therefore gets 4/8, half the table width, and Price and
                                // Total each get 1.2/8, 15%.
                                columns.RelativeColumn(0.8f);
                                columns.RelativeColumn(4);
                                columns.RelativeColumn(0.8f);
                                columns.RelativeColumn(1.2f);
                                columns.RelativeColumn(1.2f);
                            });

                            table.Header(header =>
                            {
                                header.Cell().BorderBottom(0.5f).Padding(4).Text("Qty").Bold().FontSize(8);
                                header.Cell().BorderBottom(0.5f).Padding(4).Text("Item").Bold().FontSize(8);
                                header.Cell().BorderBottom(0.5f).Padding(4).Text("Tax").Bold().FontSize(8);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Price").Bold().FontSize(8);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Total").Bold().FontSize(8);
                            });

                            // Each iteration adds exactly five cells, matching the five column
                            // definitions, so each item fills one table row.
                            foreach (var item in data.Items)
                            {
                                table.Cell().Padding(3).Text($"{item.Quantity:G}").FontSize(8);
                                table.Cell().Padding(3).Column(c =>
                                {
                                    c.Item().Text(item.Name).FontSize(8);
                                    // DiscountAmount is nullable, and a lifted comparison with
                                    // null is false. A missing discount therefore shows no
                                    // discount line, and .Value is reached only when a value
                                    // exists.
                                    if (item.DiscountAmount > 0)
                                        c.Item().Text("Discount: -" + _formatting.FormatCurrency(item.DiscountAmount.Value))
                                            .FontSize(7).FontColor(Colors.Red.Medium);
                                });
                                table.Cell().Padding(3).Text(item.TaxLabel).FontSize(8);
                                table.Cell().Padding(3).AlignRight().Text(_formatting.FormatCurrency(item.UnitPrice)).FontSize(8);
                                table.Cell().Padding(3).AlignRight().Text(_formatting.FormatCurrency(item.LineTotal)).FontSize(8);
                            }
                        });
                    }
                    else
                    {
                        col.Item().PaddingTop(8).Text("No line items available")
                            .FontSize(9).FontColor(Colors.Grey.Darken1);
                    }

                    col.Item().PaddingTop(12).LineHorizontal(0.5f);

                    // The empty relative item absorbs the free width and pushes the fixed 180pt
                    // totals column to the right edge. Inside it, labels stretch and amounts sit
                    // in a 70pt right-aligned slot.
                    col.Item().PaddingTop(8).AlignRight().Row(row =>
                    {
                        row.RelativeItem();
                        row.ConstantItem(180).Column(totals =>
                        {
                            totals.Item().Row(r =>
                            {
                                r.RelativeItem().Text("Subtotal").FontSize(9);
                                r.ConstantItem(70).AlignRight().Text(_formatting.FormatCurrency(data.Subtotal)).FontSize(9);
                            });

                            // The discount row appears only for a positive DiscountTotal and is
                            // shown with a leading minus sign in red. Subtotal and TOTAL are
                            // always printed.
                            if (data.DiscountTotal > 0)
                            {
                                totals.Item().PaddingTop(2).Row(r =>
                                {
                                    r.RelativeItem().Text("Discount").FontSize(9).FontColor(Colors.Red.Medium);
                                    r.ConstantItem(70).AlignRight().Text("-" + _formatting.FormatCurrency(data.DiscountTotal))
                                        .FontSize(9).FontColor(Colors.Red.Medium);
                                });
                            }

                            totals.Item().PaddingTop(4).LineHorizontal(0.5f);

                            totals.Item().PaddingTop(4).Row(r =>
                            {
                                r.RelativeItem().Text("TOTAL").Bold().FontSize(12);
                                r.ConstantItem(70).AlignRight().Text(_formatting.FormatCurrency(data.Total)).Bold().FontSize(12);
                            });
                        });
                    });

                    // The change row sits inside this block, so change is never shown when there
                    // are no payments, whatever ChangeAmount holds.
                    if (data.Payments.Count > 0)
                    {
                        col.Item().PaddingTop(14).LineHorizontal(0.5f);
                        col.Item().PaddingTop(8).Text("Payment").Bold().FontSize(10);

                        foreach (var payment in data.Payments)
                        {
                            col.Item().PaddingTop(2).Row(row =>
                            {
                                row.RelativeItem().Text(payment.PaymentType).FontSize(9);
                                row.ConstantItem(80).AlignRight().Text(_formatting.FormatCurrency(payment.Amount)).FontSize(9);
                            });
                        }

                        // Only a positive change amount produces the Change Due row. Zero or less
                        // is left out.
                        if (data.ChangeAmount > 0)
                        {
                            col.Item().PaddingTop(4).Row(row =>
                            {
                                row.RelativeItem().Text("Change Due").Bold().FontSize(10);
                                row.ConstantItem(80).AlignRight().Text(_formatting.FormatCurrency(data.ChangeAmount)).Bold().FontSize(10);
                            });
                        }
                    }

                    // The invoice QR gets a fixed 120 by 120 box, unlike the slip, which caps the
                    // width at 150. Invalid Base64 throws here just as it does for the slip.
                    if (!string.IsNullOrEmpty(data.QRCodeBase64))
                    {
                        col.Item().PaddingTop(16).AlignCenter().Width(120).Height(120)
                            .Image(Convert.FromBase64String(data.QRCodeBase64));
                    }
                });
            });
        });

        // As with the slip, rendering is synchronous, and exceptions are thrown from the call
        // itself.
        return Task.FromResult(document.GeneratePdf());
    }

    /// <summary>
    /// Builds a one-column report whose title and optional sections depend on data.Kind. The four
    /// detail tables are controlled only by whether their lists are non-empty.
    /// </summary>
    public Task<byte[]> GenerateReportPdfAsync(ReportPdfData data)
    {
        // Product, Category and DailySummary each get their own title. Overview and any other
        // value fall through to the generic "Sales Report".
        var title = data.Kind switch
        {
            ReportKind.Product => "Product Sales Report",
            ReportKind.Category => "Category Sales Report",
            ReportKind.DailySummary => "Daily Summary Report",
            _ => "Sales Report"
        };

        // The three flags gate only the summary figures, the payment-type table and the
        // top-sellers table. For example, a Category report prints neither summary nor top
        // sellers, but still prints a Sales by Product table if that list is non-empty.
        var showSummary = data.Kind is ReportKind.Overview or ReportKind.DailySummary;
        var showPaymentTypes = data.Kind == ReportKind.Overview;
        var showTopSellers = data.Kind is ReportKind.Overview or ReportKind.Product;

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(30);
                page.DefaultTextStyle(x => x.FontSize(9));

                page.Content().Column(col =>
                {
                    col.Item().Text(title).Bold().FontSize(20);
                    if (!string.IsNullOrEmpty(data.CompanyName))
                        col.Item().Text(data.CompanyName).FontSize(11).FontColor(Colors.Grey.Darken1);
                    // Both ends of the period use the culture-dependent "/" separator, and no time
                    // of day is shown.
                    col.Item().PaddingTop(2).Text($"Period: {data.DateFrom:dd/MM/yyyy} — {data.DateTo:dd/MM/yyyy}")
                        .FontSize(10).FontColor(Colors.Grey.Darken1);

                    col.Item().PaddingTop(8).LineHorizontal(1);

                    if (showSummary)
                    {
                        // Three relative items of equal weight split the row into thirds: revenue,
                        // invoice count and refunds.
                        col.Item().PaddingTop(14).Row(row =>
                        {
                            row.RelativeItem().Column(c =>
                            {
                                c.Item().Text("Total Revenue").FontSize(9).FontColor(Colors.Grey.Darken1);
                                c.Item().Text(_formatting.FormatCurrency(data.TotalRevenue)).Bold().FontSize(16);
                            });
                            row.RelativeItem().Column(c =>
                            {
                                c.Item().Text("Invoices").FontSize(9).FontColor(Colors.Grey.Darken1);
                                c.Item().Text(data.InvoiceCount.ToString()).Bold().FontSize(16);
                            });
                            row.RelativeItem().Column(c =>
                            {
                                c.Item().Text("Refunds").FontSize(9).FontColor(Colors.Grey.Darken1);
                                // Refund amount and refund count share one line, so a count of 3
                                // reads as the formatted amount followed by "(3)", in red.
                                c.Item().Text($"{_formatting.FormatCurrency(data.RefundTotal)} ({data.RefundCount})")
                                    .Bold().FontSize(14).FontColor(Colors.Red.Medium);
                            });
                        });

                        col.Item().PaddingTop(14).LineHorizontal(0.5f);
                    }

                    // The heading and table appear only for an Overview report that has at least
                    // one payment-type row, so an empty list leaves no orphan heading.
                    if (showPaymentTypes && data.RevenueByPaymentType.Count > 0)
                    {
                        col.Item().PaddingTop(12).Text("Revenue by Payment Type").Bold().FontSize(12);
                        col.Item().PaddingTop(6).Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                columns.RelativeColumn(3);
                                columns.RelativeColumn(2);
                                columns.RelativeColumn(1);
                            });

                            table.Header(header =>
                            {
                                header.Cell().BorderBottom(0.5f).Padding(4).Text("Type").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Amount").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("%").Bold().FontSize(9);
                            });

                            foreach (var p in data.RevenueByPaymentType)
                            {
                                table.Cell().Padding(3).Text(p.PaymentType).FontSize(9);
                                table.Cell().Padding(3).AlignRight().Text(_formatting.FormatCurrency(p.TotalAmount)).FontSize(9);
                                // The percentage is printed with its default ToString and a % sign
                                // appended. No rounding happens here, so the value shows exactly
                                // as supplied.
                                table.Cell().Padding(3).AlignRight().Text($"{p.Percentage}%").FontSize(9);
                            }
                        });
                    }

                    if (showTopSellers && data.TopSellers.Count > 0)
                    {
                        col.Item().PaddingTop(14).Text("Top Sellers").Bold().FontSize(12);
                        col.Item().PaddingTop(6).Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                // The rank column is a fixed 30pt. The remaining width is shared 4
                                // : 1.5 : 2 between product, quantity and revenue.
                                columns.ConstantColumn(30);
                                columns.RelativeColumn(4);
                                columns.RelativeColumn(1.5f);
                                columns.RelativeColumn(2);
                            });

                            table.Header(header =>
                            {
                                header.Cell().BorderBottom(0.5f).Padding(4).Text("#").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).Text("Product").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Qty").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Revenue").Bold().FontSize(9);
                            });

                            foreach (var p in data.TopSellers)
                            {
                                table.Cell().Padding(3).Text(p.Rank.ToString()).FontSize(9);
                                table.Cell().Padding(3).Text(p.ProductName).FontSize(9);
                                // Quantities use the general "G" format specifier, the same as the
                                // invoice quantity column.
                                table.Cell().Padding(3).AlignRight().Text($"{p.QuantitySold:G}").FontSize(9);
                                table.Cell().Padding(3).AlignRight().Text(_formatting.FormatCurrency(p.Revenue)).FontSize(9);
                            }
                        });
                    }

                    // Printed for any report kind whenever the list has entries, with the same 4 :
                    // 1.5 : 2 column split used for categories below.
                    if (data.SalesByProduct.Count > 0)
                    {
                        col.Item().PaddingTop(14).Text("Sales by Product").Bold().FontSize(12);
                        col.Item().PaddingTop(6).Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                columns.RelativeColumn(4);
                                columns.RelativeColumn(1.5f);
                                columns.RelativeColumn(2);
                            });

                            table.Header(header =>
                            {
                                header.Cell().BorderBottom(0.5f).Padding(4).Text("Product").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Qty").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Revenue").Bold().FontSize(9);
                            });

                            foreach (var p in data.SalesByProduct)
                            {
                                table.Cell().Padding(3).Text(p.ProductName).FontSize(9);
                                table.Cell().Padding(3).AlignRight().Text($"{p.QuantitySold:G}").FontSize(9);
                                table.Cell().Padding(3).AlignRight().Text(_formatting.FormatCurrency(p.Revenue)).FontSize(9);
                            }
                        });
                    }

                    // Mirrors the product table, with the category name in the first column. It
                    // too depends only on list content, not on Kind.
                    if (data.SalesByCategory.Count > 0)
                    {
                        col.Item().PaddingTop(14).Text("Sales by Category").Bold().FontSize(12);
                        col.Item().PaddingTop(6).Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                columns.RelativeColumn(4);
                                columns.RelativeColumn(1.5f);
                                columns.RelativeColumn(2);
                            });

                            table.Header(header =>
                            {
                                header.Cell().BorderBottom(0.5f).Padding(4).Text("Category").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Qty").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Revenue").Bold().FontSize(9);
                            });

                            foreach (var p in data.SalesByCategory)
                            {
                                table.Cell().Padding(3).Text(p.CategoryName).FontSize(9);
                                table.Cell().Padding(3).AlignRight().Text($"{p.QuantitySold:G}").FontSize(9);
                                table.Cell().Padding(3).AlignRight().Text(_formatting.FormatCurrency(p.Revenue)).FontSize(9);
                            }
                        });
                    }

                    // Printed whenever daily rows exist, regardless of Kind. The first column is
                    // twice the width of the invoice-count column.
                    if (data.DailySummary.Count > 0)
                    {
                        col.Item().PaddingTop(14).Text("Daily Summary").Bold().FontSize(12);
                        col.Item().PaddingTop(6).Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                columns.RelativeColumn(2);
                                columns.RelativeColumn(1);
                                columns.RelativeColumn(1.5f);
                                columns.RelativeColumn(1.5f);
                                columns.RelativeColumn(1.5f);
                            });

                            table.Header(header =>
                            {
                                header.Cell().BorderBottom(0.5f).Padding(4).Text("Date").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Invoices").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Revenue").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Refunds").Bold().FontSize(9);
                                header.Cell().BorderBottom(0.5f).Padding(4).AlignRight().Text("Net").Bold().FontSize(9);
                            });

                            foreach (var d in data.DailySummary)
                            {
                                // Only the date part is printed, in the same dd/MM/yyyy pattern as
                                // the period line.
                                table.Cell().Padding(3).Text(d.Date.ToString("dd/MM/yyyy")).FontSize(9);
                                table.Cell().Padding(3).AlignRight().Text(d.InvoiceCount.ToString()).FontSize(9);
                                table.Cell().Padding(3).AlignRight().Text(_formatting.FormatCurrency(d.Revenue)).FontSize(9);
                                table.Cell().Padding(3).AlignRight().Text(_formatting.FormatCurrency(d.RefundTotal)).FontSize(9).FontColor(Colors.Red.Medium);
                                // Net revenue is printed as supplied in the row and is not
                                // computed here from revenue and refunds. It is the only bold cell
                                // in the row.
                                table.Cell().Padding(3).AlignRight().Text(_formatting.FormatCurrency(d.NetRevenue)).Bold().FontSize(9);
                            }
                        });
                    }

                    col.Item().PaddingTop(16).LineHorizontal(0.5f);
                    // DateTime.Now is the local time of the machine at render time, so rendering
                    // the same data twice can differ in this footer line.
                    col.Item().PaddingTop(6).Text($"Generated: {DateTime.Now:dd/MM/yyyy HH:mm}")
                        .FontSize(8).FontColor(Colors.Grey.Darken1);
                });
            });
        });

        // Rendering is again synchronous, and the completed Task carries the PDF bytes.
        return Task.FromResult(document.GeneratePdf());
    }
}
