/*
 * Builds the advance-invoice chain page in code. The constructor gives the chain list a row
 * factory as its item template, and the data-context hook starts the view model's async
 * initialization. Each row is a bordered eight-column grid. Its text cells bind to properties of
 * the AdvanceChainRow item, and its two buttons reach up to the enclosing ListBox to run
 * page-level commands, passing the row's invoice number.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using JalteTia.Application.Advance.Queries;
using JalteTia.Converters;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

public partial class AdvanceInvoicesPageView : UserControl
{
    public AdvanceInvoicesPageView()
    {
        InitializeComponent();
        // The template must be set after InitializeComponent, because ChainList is a named XAML
        // control that is only created once the markup has loaded.
        ChainList.ItemTemplate = RowTemplate.Of<AdvanceChainRow>(ViewBuilder.BuildChainRow);
    }

    /// <summary>The page checks the SDC licence and loads its list once it is shown.</summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // This runs on every data-context change, so replacing the view model with another
        // instance starts that instance's initialization too. The returned task is discarded, so
        // the handler does not wait for loading to finish.
        if (DataContext is AdvanceInvoicesPageViewModel viewModel)
            _ = viewModel.InitializeAsync();
    }

    private class ViewBuilder
    {
        /// <summary>
        /// Each call builds a new, independent control tree for one row. No binding below sets a
        /// source, so each one resolves against the row's data context, which is the list item.
        /// </summary>
        public static object BuildChainRow(IServiceProvider serviceProvider)
        {
            // Only the bottom edge has thickness, so stacked rows are separated by a single thin
            // line rather than boxed.
            var row = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0x08000000u),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 10, 0, 10)
            };

            // There are eight columns, indexed 0 to 7 below. Only the star column (customer)
            // grows; the other widths are fixed, so long numbers and names are cut off with an
            // ellipsis.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("240,110,110,160,*,120,90,100"),
                VerticalAlignment = VerticalAlignment.Center
            };
            row.Child = grid;

            var numberText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(20, 0, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(numberText, 0);
            // The invoice number is shown here and is also reused below as the command parameter
            // for both buttons.
            numberText.Bind(TextBlock.TextProperty, new Binding("InvoiceNumber"));
            grid.Children.Add(numberText);

            var typeText = new TextBlock
            {
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(typeText, 1);
            typeText.Bind(TextBlock.TextProperty, new Binding("OriginalInvoiceType"));
            grid.Children.Add(typeText);

            var statusText = new TextBlock
            {
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(statusText, 2);
            statusText.Bind(TextBlock.TextProperty, new Binding("Position"));
            grid.Children.Add(statusText);

            var dateText = new TextBlock
            {
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(dateText, 3);
            // CreatedAt is rendered as year-month-day followed by 24-hour hours and minutes, with
            // no seconds.
            dateText.Bind(TextBlock.TextProperty, new Binding("CreatedAt") { StringFormat = "{0:yyyy-MM-dd HH:mm}" });
            grid.Children.Add(dateText);

            var customerText = new TextBlock
            {
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(customerText, 4);
            customerText.Bind(TextBlock.TextProperty, new Binding("OperatorName"));
            // A dynamic resource is used so the colour is looked up by key and follows theme
            // changes at runtime.
            customerText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            grid.Children.Add(customerText);

            var amountText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 16, 0)
            };
            Grid.SetColumn(amountText, 5);
            // The amount is formatted by MoneyConverter rather than a StringFormat, and it is
            // right-aligned with a margin so it stays clear of the View button.
            amountText.Bind(TextBlock.TextProperty, new Binding("TotalAmount") { Converter = MoneyConverter.Instance });
            grid.Children.Add(amountText);

            var viewButton = new Button
            {
                Content = "View",
                FontSize = 13,
                FontWeight = FontWeight.Bold,
                Height = 32,
                Padding = new Thickness(14, 4, 14, 4),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            viewButton.Classes.Add("outline");
            Grid.SetColumn(viewButton, 6);
            // The row's own data context is the item, not the page view model. This binding
            // therefore walks up to the nearest ListBox and reads the command from its
            // DataContext. If the row is hosted outside a ListBox, the command stays unbound.
            viewButton.Bind(Button.CommandProperty, new Binding("DataContext.ViewChainInvoiceCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox) }
            });
            // The command parameter is the bound invoice number, so the page command receives the
            // string that identifies which chain entry was clicked.
            viewButton.Bind(Button.CommandParameterProperty, new Binding("InvoiceNumber"));
            grid.Children.Add(viewButton);

            // Reprint sends the same invoice number to the page's ReprintCommand.
            var reprintButton = new Button
            {
                Content = "Reprint",
                FontSize = 13,
                FontWeight = FontWeight.Bold,
                Height = 32,
                Padding = new Thickness(14, 4, 14, 4),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            reprintButton.Classes.Add("outline");
            Grid.SetColumn(reprintButton, 7);
            reprintButton.Bind(Button.CommandProperty, new Binding("DataContext.ReprintCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox) }
            });
            reprintButton.Bind(Button.CommandParameterProperty, new Binding("InvoiceNumber"));
            grid.Children.Add(reprintButton);

            // The Border is the root of the row, and the grid with all its cells hangs beneath it.
            return row;
        }
    }
}
