/*
 * Builds the two visual rows used for purchase-order lines in the inventory page: an editable
 * entry row and a read-only summary row. Each call creates a new element tree and keeps no state
 * between calls. Per-line values such as the selected product, quantities and cost bind to the
 * row's own DataContext. The product list and the remove command are found on the DataContext of
 * the nearest ItemsControl ancestor, so a row works only when it is hosted inside an ItemsControl
 * whose DataContext exposes those members.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using JalteTia.Converters;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

public partial class InventoryManagementPageView : UserControl
{
    private partial class InventoryPageBuilder
    {
        /// <summary>
        /// Builds a purchase-order entry row (product search + qty + unit cost + remove).
        /// </summary>
        public static object BuildItemEntryRow(IServiceProvider serviceProvider)
        {
            // The bottom-only border draws a faint divider between rows: black at alpha 0x08 of
            // 255, about 3% opacity. Row height is not fixed. Each control is 40 px tall, and the
            // 6 px top and bottom padding makes the row about 52 px. The star column gives the
            // product search whatever width is left after the fixed 90 + 90 + 36 px columns.
            var row = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(Color.FromArgb(0x08, 0x00, 0x00, 0x00)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 6, 0, 6),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(1, GridUnitType.Star),
                        new ColumnDefinition(90, GridUnitType.Pixel),
                        new ColumnDefinition(90, GridUnitType.Pixel),
                        new ColumnDefinition(36, GridUnitType.Pixel),
                    },
                    Children =
                    {
                        new AutoCompleteBox
                        {
                            // ItemsSource uses a FindAncestor binding to reach the ItemsControl,
                            // because the row's DataContext is a single line and has no product
                            // list. SelectedProduct binds on that line. A MinimumPrefixLength of 0
                            // lets suggestions appear before any text is typed, and
                            // ContainsOrdinal matches the typed text anywhere in an entry's text
                            // using ordinal comparison. The quantity and cost boxes bind to text
                            // properties, so parsing those values into numbers is left to the
                            // line's view model. The remove button's empty Binding() passes the
                            // row's own DataContext as the parameter, so the ancestor's
                            // RemovePOLineCommand receives the line to remove.
                            [Grid.ColumnProperty] = 0,
                            [!AutoCompleteBox.ItemsSourceProperty] = new Binding("DataContext.AvailableProducts") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) } },
                            [!AutoCompleteBox.SelectedItemProperty] = new Binding("SelectedProduct"),
                            FilterMode = AutoCompleteFilterMode.ContainsOrdinal,
                            Watermark = "Search product...",
                            MinimumPrefixLength = 0,
                            IsTextCompletionEnabled = true,
                            FontSize = 14,
                            FontWeight = FontWeight.Bold,
                            Height = 40,
                            Margin = new Thickness(0, 0, 8, 0)
                        },

                        new TextBox
                        {
                            [Grid.ColumnProperty] = 1,
                            [!TextBox.TextProperty] = new Binding("OrderedQtyText"),
                            Watermark = "0",
                            FontSize = 14,
                            FontWeight = FontWeight.Bold,
                            Height = 40,
                            Margin = new Thickness(0, 0, 8, 0),
                            VerticalContentAlignment = VerticalAlignment.Center
                        },

                        new TextBox
                        {
                            [Grid.ColumnProperty] = 2,
                            [!TextBox.TextProperty] = new Binding("UnitCostText"),
                            Watermark = "0.00",
                            FontSize = 14,
                            FontWeight = FontWeight.Bold,
                            Height = 40,
                            Margin = new Thickness(0, 0, 8, 0),
                            VerticalContentAlignment = VerticalAlignment.Center
                        },

                        new Button
                        {
                            [Grid.ColumnProperty] = 3,
                            Content = "×",
                            Classes = { "outline" },
                            FontSize = 16,
                            FontWeight = FontWeight.Bold,
                            Height = 40,
                            Padding = new Thickness(6, 0, 6, 0),
                            [!Button.CommandProperty] = new Binding("DataContext.RemovePOLineCommand") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) } },
                            [!Button.CommandParameterProperty] = new Binding()
                        }
                    }
                }
            };

            // The Border is returned as object, so callers receive it without its concrete type.
            return row;
        }

        /// <summary>
        /// Builds a purchase-order line summary row (product + ordered + received + unit cost).
        /// </summary>
        public static object BuildItemSummaryRow(IServiceProvider serviceProvider)
        {
            // Unlike the entry row, this row fixes its Height at 44 instead of using padding, so
            // every summary row is the same height. There are three 80 px columns for the ordered
            // quantity, received quantity and unit cost, and the star column takes the rest of the
            // width for the product name.
            var row = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(Color.FromArgb(0x08, 0x00, 0x00, 0x00)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Height = 44,
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(1, GridUnitType.Star),
                        new ColumnDefinition(80, GridUnitType.Pixel),
                        new ColumnDefinition(80, GridUnitType.Pixel),
                        new ColumnDefinition(80, GridUnitType.Pixel),
                    },
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock
                        {
                            // The product name is trimmed with an ellipsis so a long name cannot
                            // push into the fixed number columns. The quantities use the "{0:G}"
                            // general format, and the unit cost is formatted by
                            // MoneyConverter.Instance. These three columns have no margins, so
                            // their text starts at the left edge of each 80 px cell.
                            [Grid.ColumnProperty] = 0,
                            [!TextBlock.TextProperty] = new Binding("LineProductName"),
                            FontWeight = FontWeight.Bold,
                            FontSize = 14,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(14, 0, 14, 0),
                            TextTrimming = TextTrimming.CharacterEllipsis
                        },

                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 1,
                            [!TextBlock.TextProperty] = new Binding("OrderedQty") { StringFormat = "{0:G}" },
                            FontWeight = FontWeight.Bold,
                            FontSize = 14,
                            VerticalAlignment = VerticalAlignment.Center
                        },

                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 2,
                            [!TextBlock.TextProperty] = new Binding("ReceivedQty") { StringFormat = "{0:G}" },
                            FontWeight = FontWeight.Bold,
                            FontSize = 14,
                            VerticalAlignment = VerticalAlignment.Center
                        },

                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 3,
                            [!TextBlock.TextProperty] = new Binding("UnitCost") { Converter = MoneyConverter.Instance },
                            FontWeight = FontWeight.Bold,
                            FontSize = 14,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    }
                }
            };

            // The finished summary row is returned as object, the same way the entry row is
            // returned.
            return row;
        }
    }
}
