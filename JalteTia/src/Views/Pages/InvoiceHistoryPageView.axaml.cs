/*
 * Builds the list rows of the invoice history page in code rather than in markup. The constructor
 * loads the markup, then gives two lists item templates, so that a static builder method produces
 * each row. The invoice row is a clickable button whose command and parameter both come from
 * bindings, so clicking a row hands that row's own item to the detail command on the enclosing
 * list's data context. Colours and fonts are dynamic resources, so rows follow theme changes
 * without being rebuilt, and the text comes from bindings by property name on each row's item.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using JalteTia.Converters;
using JalteTia.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Views.Pages;

public partial class InvoiceHistoryPageView : UserControl
{
    public InvoiceHistoryPageView()
    {
        // This must run first, because InvoiceList and LineList are filled from the markup here
        // and would still be null before it.
        InitializeComponent();
        // The builders are the page's item templates.
        InvoiceList.ItemTemplate = RowTemplate.Of<object>(InvoiceHistoryPageBuilder.BuildInvoiceRow);
        LineList.ItemTemplate = RowTemplate.Of<object>(InvoiceHistoryPageBuilder.BuildLineRow);
    }

    private partial class InvoiceHistoryPageBuilder
    {
        /// <summary>
        /// Each call creates a fresh control tree for one row. A button is the root, and a grid
        /// inside it splits the row into a stretching details column and a total-amount column.
        /// </summary>
        public static object BuildInvoiceRow(IServiceProvider serviceProvider)
        {
            var button = new Button
            {
                Margin = new Thickness(0, 3, 0, 3),
                Padding = new Thickness(20, 14, 20, 14),
                CornerRadius = new CornerRadius(10),
                BorderBrush = new ImmutableSolidColorBrush(0x10000000),
                BorderThickness = new Thickness(1),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            // A dynamic resource rather than a fixed brush, so the background changes with the
            // active theme.
            button.Bind(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("BgSurfaceBrush"));
            // A row's data context is its invoice item, not the page view model, so the command is
            // found on the DataContext of the nearest ancestor ItemsControl. Using nameof keeps
            // the path string in step if the command property is renamed.
            button.Bind(Button.CommandProperty, new Binding("DataContext." + nameof(InvoiceHistoryPageViewModel.ViewDetailCommand))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // An empty Binding resolves to the data context itself, so the command receives the
            // whole invoice item of the clicked row.
            button.Bind(Button.CommandParameterProperty, new Binding());

            // Column "*" takes all remaining width for the details, while "Auto" sizes the second
            // column to the total amount text.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            button.Content = grid;

            var details = new StackPanel { Spacing = 6 };
            Grid.SetColumn(details, 0);
            grid.Children.Add(details);

            var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
            details.Children.Add(header);

            var invoiceNumber = new TextBlock
            {
                FontSize = 17,
                FontWeight = FontWeight.Bold,
                FontFamily = new FontFamily("Courier New,monospace")
            };
            // String paths resolve against the item only at runtime, so a misspelt property name
            // leaves the text empty instead of failing the build.
            invoiceNumber.Bind(TextBlock.TextProperty, new Binding("InvoiceNumber"));
            invoiceNumber.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentBrush"));
            header.Children.Add(invoiceNumber);

            var statusBadge = new Border
            {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10, 4, 10, 4),
                VerticalAlignment = VerticalAlignment.Center
            };
            statusBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BgSurfaceAltBrush"));
            header.Children.Add(statusBadge);

            var status = new TextBlock { FontSize = 13, FontWeight = FontWeight.Bold };
            status.Bind(TextBlock.TextProperty, new Binding("Status"));
            statusBadge.Child = status;

            var meta = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            details.Children.Add(meta);

            var invoiceTypeBadge = new Border
            {
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(8, 3, 8, 3)
            };
            invoiceTypeBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BgSurfaceAltBrush"));
            meta.Children.Add(invoiceTypeBadge);

            var invoiceType = new TextBlock { FontSize = 13, FontWeight = FontWeight.Bold };
            invoiceType.Bind(TextBlock.TextProperty, new Binding("InvoiceType"));
            invoiceType.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
            invoiceTypeBadge.Child = invoiceType;

            var transactionTypeBadge = new Border
            {
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(8, 3, 8, 3)
            };
            transactionTypeBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BgSurfaceAltBrush"));
            meta.Children.Add(transactionTypeBadge);

            var transactionType = new TextBlock { FontSize = 13, FontWeight = FontWeight.Bold };
            transactionType.Bind(TextBlock.TextProperty, new Binding("TransactionType"));
            transactionType.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
            transactionTypeBadge.Child = transactionType;

            var cashierName = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            cashierName.Bind(TextBlock.TextProperty, new Binding("CashierName"));
            cashierName.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
            meta.Children.Add(cashierName);

            var createdAt = new TextBlock
            {
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The format puts day before month, zero-pads both, and uses a 24-hour clock because
            // of HH.
            createdAt.Bind(TextBlock.TextProperty, new Binding("CreatedAt") { StringFormat = "{0:dd/MM/yyyy HH:mm}" });
            createdAt.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
            meta.Children.Add(createdAt);

            var buyerId = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            buyerId.Bind(TextBlock.TextProperty, new Binding("BuyerId") { StringFormat = "TIN: {0}" });
            buyerId.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentBrush"));
            // Visibility is bound to the same property through a second binding. When BuyerId is
            // null or empty, the whole label is hidden rather than showing a bare "TIN: " prefix.
            buyerId.Bind(Visual.IsVisibleProperty, new Binding("BuyerId") { Converter = StringConverters.IsNotNullOrEmpty });
            meta.Children.Add(buyerId);

            var totalAmount = new TextBlock
            {
                FontSize = 18,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(16, 0, 0, 0)
            };
            Grid.SetColumn(totalAmount, 1);
            // The amount text is produced by MoneyConverter instead of a StringFormat. The left
            // margin set above keeps it apart from the details column.
            totalAmount.Bind(TextBlock.TextProperty, new Binding("TotalAmount") { Converter = MoneyConverter.Instance });
            totalAmount.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("FontDisplay"));
            totalAmount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentBrush"));
            grid.Children.Add(totalAmount);

            // The button is returned as the row root, typed as object to match the delegate that
            // RowTemplate.Of receives.
            return button;
        }
    }
}
