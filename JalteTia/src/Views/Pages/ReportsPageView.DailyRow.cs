/*
 * Builds one row of the daily reports table in code: a bottom-bordered grid whose five fixed-width
 * cells bind to properties of the row's data context. BuildDailyRow adds the date and
 * invoice-count cells itself, then calls CreateAmountText for the three money columns, which share
 * formatting and differ only in bound path, column and optional colour resource.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace JalteTia.Views.Pages;

public partial class ReportsPageView : UserControl
{
    private partial class ReportsPageBuilder
    {
        // One daily summary row: date, invoice count, revenue, refunds, net revenue.
        public static object BuildDailyRow(IServiceProvider serviceProvider)
        {
            // Only the bottom edge is drawn, so stacked rows get a single divider between them.
            var border = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0x08000000u),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Height = 48
            };

            // Widths are fixed pixels, totalling 580; the column indices set below (0 to 4) must
            // keep this order.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("110,80,130,130,130"),
                VerticalAlignment = VerticalAlignment.Center
            };
            border.Child = grid;

            var dateText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(20, 0, 20, 0)
            };
            Grid.SetColumn(dateText, 0);
            // Shows day/month/year with two-digit day and month, resolved against the inherited
            // DataContext.
            dateText.Bind(TextBlock.TextProperty, new Binding("Date") { StringFormat = "{0:dd/MM/yyyy}" });
            grid.Children.Add(dateText);

            var invoiceCountText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(invoiceCountText, 1);
            invoiceCountText.Bind(TextBlock.TextProperty, new Binding("InvoiceCount"));
            grid.Children.Add(invoiceCountText);

            // A null key leaves the inherited foreground, so only refunds and net revenue are
            // coloured.
            grid.Children.Add(CreateAmountText("Revenue", 2, null));
            grid.Children.Add(CreateAmountText("RefundTotal", 3, "DangerBrush"));
            grid.Children.Add(CreateAmountText("NetRevenue", 4, "AccentBrush"));

            return border;
        }

        private static TextBlock CreateAmountText(string path, int column, string? foregroundKey)
        {
            var text = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(text, column);
            // N2 gives two decimals with culture group separators, e.g. 1234.5 becomes "1,234.50"
            // under en-US.
            text.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = "{0:N2}" });
            if (foregroundKey != null)
            {
                // A resource observable re-resolves the brush when the control joins the tree or
                // resources change.
                text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable(foregroundKey));
            }
            text.Bind(TextBlock.FontFamilyProperty, text.GetResourceObservable("FontDisplay"));
            return text;
        }
    }
}
