/*
 * Builds, in code, the item layouts for two report lists: one row per payment type and one row per
 * product. Each builder creates a fresh control tree, and its text and numbers are bound by
 * property name to the row's own data context. The payment-type progress bar is the exception: it
 * takes its maximum from the surrounding ItemsControl's data context, so every row in that list
 * shares one scale. Shared resources supply brushes and the display font.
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
        /// <summary>
        /// Returns a four-column grid whose bindings need each item to expose PaymentType,
        /// Percentage and TotalAmount.
        /// </summary>
        public static object BuildPaymentTypeRow(IServiceProvider sp)
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("80,*,200,Auto"),
                Margin = new Thickness(0, 6, 0, 6)
            };

            var paymentType = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(paymentType, 0);
            paymentType.Bind(TextBlock.TextProperty, new Binding("PaymentType"));
            grid.Children.Add(paymentType);

            var percentage = new TextBlock
            {
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0)
            };
            Grid.SetColumn(percentage, 1);
            // F1 turns 37.456 into "37.5%"; the percent sign is literal, so the value must already
            // be in percent units rather than a fraction.
            percentage.Bind(TextBlock.TextProperty, new Binding("Percentage") { StringFormat = "{0:F1}%" });
            // Binding to a resource observable rather than assigning a brush lets the colour
            // follow later changes to the TextTertiaryBrush resource.
            percentage.Bind(TextBlock.ForegroundProperty, percentage.GetResourceObservable("TextTertiaryBrush"));
            grid.Children.Add(percentage);

            var bar = new ProgressBar
            {
                Height = 10,
                VerticalAlignment = VerticalAlignment.Center,
                Minimum = 0
            };
            Grid.SetColumn(bar, 2);
            // The binding climbs to the nearest ItemsControl ancestor, so it resolves only once
            // the row sits inside one. A row whose TotalAmount equals MaxPaymentRevenue fills its
            // bar.
            bar.Bind(ProgressBar.MaximumProperty, new Binding("DataContext.MaxPaymentRevenue")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            bar.Bind(ProgressBar.ValueProperty, new Binding("TotalAmount"));
            bar.Bind(ProgressBar.ForegroundProperty, bar.GetResourceObservable("AccentBrush"));
            grid.Children.Add(bar);

            var totalAmount = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0)
            };
            Grid.SetColumn(totalAmount, 3);
            // N2 adds group separators and two decimals, so 1234.5 shows as "1,234.50" in a
            // culture using comma and point.
            totalAmount.Bind(TextBlock.TextProperty, new Binding("TotalAmount") { StringFormat = "{0:N2}" });
            totalAmount.Bind(TextBlock.FontFamilyProperty, totalAmount.GetResourceObservable("FontDisplay"));
            grid.Children.Add(totalAmount);

            return grid;
        }

        /// <summary>
        /// The Border is the returned root, so its one-pixel bottom line spans the whole 48-high
        /// row; items must expose ProductName, QuantitySold and Revenue.
        /// </summary>
        public static object BuildProductRow(IServiceProvider sp)
        {
            var border = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(134217728u),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Height = 48
            };

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,120,130"),
                VerticalAlignment = VerticalAlignment.Center
            };
            border.Child = grid;

            var productName = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(20, 0, 20, 0),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(productName, 0);
            productName.Bind(TextBlock.TextProperty, new Binding("ProductName"));
            grid.Children.Add(productName);

            var quantitySold = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(quantitySold, 1);
            // F2 keeps fractional quantities readable without group separators, so 2.5 shows as
            // "2.50".
            quantitySold.Bind(TextBlock.TextProperty, new Binding("QuantitySold") { StringFormat = "{0:F2}" });
            grid.Children.Add(quantitySold);

            var revenue = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(revenue, 2);
            revenue.Bind(TextBlock.TextProperty, new Binding("Revenue") { StringFormat = "{0:N2}" });
            revenue.Bind(TextBlock.ForegroundProperty, revenue.GetResourceObservable("AccentBrush"));
            revenue.Bind(TextBlock.FontFamilyProperty, revenue.GetResourceObservable("FontDisplay"));
            grid.Children.Add(revenue);

            return border;
        }
    }
}
