/*
 * Builds one row of a stock-receiving list: a bordered grid showing a product name, the remaining
 * and previously received quantities, and an editable quantity to receive. Each cell gets its
 * value through a binding on the row's data context, so the same control tree works for whatever
 * item it is given.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace JalteTia.Views.Pages;

public partial class InventoryManagementPageView : UserControl
{
    private partial class InventoryPageBuilder
    {
        /// <summary>
        /// Returns the outer Border typed as object, with the grid and all four cells beneath it.
        /// </summary>
        public static object BuildReceiveRow(IServiceProvider serviceProvider)
        {
            // Only the bottom edge has thickness, so stacked rows show one dividing line between
            // them; the fixed height keeps rows uniform.
            var border = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0x08000000u),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Height = 44
            };

            // The star column takes the width left after the three fixed columns: in a 500-pixel
            // row the product name gets 500 - 250 = 250.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,80,80,90"),
                VerticalAlignment = VerticalAlignment.Center
            };
            border.Child = grid;

            // Product name
            var productName = new TextBlock();
            grid.Children.Add(productName);
            Grid.SetColumn(productName, 0);
            // With no source set, the path resolves against the DataContext inherited from the
            // row.
            productName.Bind(TextBlock.TextProperty, new Binding("ProductName"));
            productName.FontWeight = FontWeight.Bold;
            productName.FontSize = 14;
            productName.VerticalAlignment = VerticalAlignment.Center;
            productName.Margin = new Thickness(14, 0, 14, 0);
            // Long names end in an ellipsis instead of overflowing into the quantity columns.
            productName.TextTrimming = TextTrimming.CharacterEllipsis;

            // Remaining quantity
            var remaining = new TextBlock();
            grid.Children.Add(remaining);
            Grid.SetColumn(remaining, 1);
            remaining.Bind(TextBlock.TextProperty, new Binding("Remaining") { StringFormat = "{0:G}" });
            remaining.FontWeight = FontWeight.Bold;
            remaining.FontSize = 14;
            remaining.VerticalAlignment = VerticalAlignment.Center;

            // Previously received quantity
            var previouslyReceived = new TextBlock();
            grid.Children.Add(previouslyReceived);
            Grid.SetColumn(previouslyReceived, 2);
            previouslyReceived.Bind(TextBlock.TextProperty, new Binding("PreviouslyReceived") { StringFormat = "{0:G}" });
            previouslyReceived.FontSize = 13;
            previouslyReceived.VerticalAlignment = VerticalAlignment.Center;
            // The brush follows the resource lookup, so it resolves once the control is placed
            // where the resource exists and updates if the resource changes.
            previouslyReceived.Bind(TextBlock.ForegroundProperty, previouslyReceived.GetResourceObservable("TextSecondaryBrush"));

            // Quantity to receive
            var receiveQty = new TextBox();
            grid.Children.Add(receiveQty);
            Grid.SetColumn(receiveQty, 3);
            // TextBox.Text binds two-way by default, so typed text is written back to
            // ReceiveQtyText as a string.
            receiveQty.Bind(TextBox.TextProperty, new Binding("ReceiveQtyText"));
            receiveQty.FontSize = 14;
            receiveQty.FontWeight = FontWeight.Bold;
            receiveQty.Margin = new Thickness(4, 2, 4, 2);

            return border;
        }
    }
}
