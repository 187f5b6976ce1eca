/*
 * Builds one invoice line as a three-column grid: quantity on the left, product name stacked over
 * a tax label in the middle, and the line total on the right. The returned grid holds no invoice
 * values itself, since every text comes from a path binding, and the tax label's colour comes from
 * a theme resource.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using JalteTia.Converters;

namespace JalteTia.Views.Pages;

public partial class InvoiceHistoryPageView : UserControl
{
    private partial class InvoiceHistoryPageBuilder
    {
        /// <summary>
        /// Builds one invoice line row. Quantity, Name, TaxLabel and LineTotal are bound by
        /// path, so they resolve against whatever DataContext the row receives.
        /// </summary>
        public static object BuildLineRow(IServiceProvider serviceProvider)
        {
            // "Auto,*,Auto" sizes the quantity and total columns to their content and gives all
            // remaining width to the details column.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Margin = new Thickness(0, 4, 0, 4)
            };

            var quantityText = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.Bold,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(quantityText, 0);
            // StringFormat turns a Quantity of 3 into "3x".
            quantityText.Bind(TextBlock.TextProperty, new Binding("Quantity") { StringFormat = "{0}x" });
            grid.Children.Add(quantityText);

            var detailsPanel = new StackPanel();
            Grid.SetColumn(detailsPanel, 1);

            var productNameText = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.Bold
            };
            productNameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            detailsPanel.Children.Add(productNameText);

            var taxLabelText = new TextBlock
            {
                FontSize = 12
            };
            // A TaxLabel of "Reduced" is shown as "Tax: Reduced".
            taxLabelText.Bind(TextBlock.TextProperty, new Binding("TaxLabel") { StringFormat = "Tax: {0}" });
            // Binding to the resource observable lets the brush update when "TextTertiaryBrush"
            // changes, instead of reading it once.
            taxLabelText.Bind(TextBlock.ForegroundProperty, taxLabelText.GetResourceObservable("TextTertiaryBrush"));
            detailsPanel.Children.Add(taxLabelText);

            grid.Children.Add(detailsPanel);

            var lineTotalText = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(lineTotalText, 2);
            lineTotalText.Bind(TextBlock.TextProperty, new Binding("LineTotal") { Converter = MoneyConverter.Instance });
            grid.Children.Add(lineTotalText);

            return grid;
        }
    }
}
