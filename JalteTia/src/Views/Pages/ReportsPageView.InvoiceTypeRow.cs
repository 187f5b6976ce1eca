/*
 * Builds one report row: a 48-pixel-high border with a bottom rule, holding a three-column grid of
 * bold text blocks. Each text block is bound by property path, so the row shows data only once it
 * gets a DataContext that has InvoiceType, TransactionType and Count. The count column also takes
 * its colour and font from application resources.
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
    #region ───────────────────── ROW BUILDER ─────────────────────

    private partial class ReportsPageBuilder
    {
        public static object BuildInvoiceTypeRow(IServiceProvider serviceProvider)
        {
            var border = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0x08000000u),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Height = 48
            };

            // The two star columns split whatever width is left after the fixed 130-pixel count
            // column, so a 530-pixel row gives 200, 200 and 130.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(130, GridUnitType.Pixel))
                },
                VerticalAlignment = VerticalAlignment.Center
            };
            border.Child = grid;

            var invoiceTypeText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(20, 0, 20, 0)
            };
            Grid.SetColumn(invoiceTypeText, 0);
            // The path resolves against the DataContext that the row inherits or is given.
            invoiceTypeText.Bind(TextBlock.TextProperty, new Binding("InvoiceType"));
            grid.Children.Add(invoiceTypeText);

            var transactionTypeText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(transactionTypeText, 1);
            transactionTypeText.Bind(TextBlock.TextProperty, new Binding("TransactionType"));
            grid.Children.Add(transactionTypeText);

            var countText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The count column's width is fixed, so counts line up from row to row.
            Grid.SetColumn(countText, 2);
            countText.Bind(TextBlock.TextProperty, new Binding("Count"));
            // The resource observables resolve once the control is in the logical tree, and they
            // update if the resources change.
            countText.Bind(TextBlock.ForegroundProperty, countText.GetResourceObservable("AccentBrush"));
            countText.Bind(TextBlock.FontFamilyProperty, countText.GetResourceObservable("FontDisplay"));
            grid.Children.Add(countText);

            // The border is the root control, so it carries the row's height and divider line.
            return border;
        }
    }

    #endregion
}
