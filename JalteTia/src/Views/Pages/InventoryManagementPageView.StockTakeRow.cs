/*
 * Builds, in code, the visual tree for one stock-take row: a fixed-height border whose grid lays
 * out product name, unit, expected quantity, an editable counted quantity and a variance cell.
 * Every cell binds by property name to the inherited data context, so the same tree fits any row
 * item that exposes those names. The variance cell holds two overlapping text blocks whose
 * visibility is linked, so only one shows at a time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using JalteTia.Converters;
using System;

namespace JalteTia.Views.Pages
{
    public partial class InventoryManagementPageView : UserControl
    {
        private partial class InventoryPageBuilder
        {
            public static object BuildStockTakeRow(IServiceProvider serviceProvider)
            {
                // Height is fixed at 56 and only the bottom edge gets a 1-pixel stroke, so stacked
                // rows are divided by a single rule.
                var border = new Border
                {
                    BorderBrush = new ImmutableSolidColorBrush(0x08000000u),
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Height = 56
                };

                // The four fixed columns take 440 pixels and the star column gets the rest, e.g.
                // an 800-pixel-wide row leaves 360 for the product name.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,90,110,130,110"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                border.Child = grid;

                // Trimming with an ellipsis keeps long product names inside the star column rather
                // than letting them spill toward the unit column.
                var productNameText = new TextBlock
                {
                    FontWeight = FontWeight.Bold,
                    FontSize = 16,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(20, 0, 20, 0),
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                Grid.SetColumn(productNameText, 0);
                productNameText.Bind(TextBlock.TextProperty, new Binding("ProductName"));
                grid.Children.Add(productNameText);

                var unitText = new TextBlock
                {
                    FontWeight = FontWeight.Bold,
                    FontSize = 15,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(unitText, 1);
                unitText.Bind(TextBlock.TextProperty, new Binding("Unit"));
                grid.Children.Add(unitText);

                var expectedQtyText = new TextBlock
                {
                    FontWeight = FontWeight.Bold,
                    FontSize = 15,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(expectedQtyText, 2);
                // F2 always prints two decimals, e.g. 3 becomes 3.00, so expected and variance
                // figures line up.
                expectedQtyText.Bind(TextBlock.TextProperty, new Binding("ExpectedQty") { StringFormat = "{0:F2}" });
                grid.Children.Add(expectedQtyText);

                var countedQtyBox = new TextBox
                {
                    FontWeight = FontWeight.Bold,
                    FontSize = 15,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                Grid.SetColumn(countedQtyBox, 3);
                // Unlike the other cells this is an editable box, and the text typed into it goes
                // back through the CountedQty binding, which is how an entered count reaches the
                // row's data.
                countedQtyBox.Bind(TextBox.TextProperty, new Binding("CountedQty"));
                grid.Children.Add(countedQtyBox);

                var negativeVarianceText = new TextBlock
                {
                    FontWeight = FontWeight.Bold,
                    FontSize = 15,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = new ImmutableSolidColorBrush(0xFFDC2626u)
                };
                Grid.SetColumn(negativeVarianceText, 4);
                negativeVarianceText.Bind(TextBlock.TextProperty, new Binding("Variance") { StringFormat = "{0:F2}" });
                // Visibility follows what EqualConverter returns for the Variance value with the
                // parameter "negative"; the next block reads this element's IsVisible, so it must
                // exist first.
                negativeVarianceText.Bind(Visual.IsVisibleProperty, new Binding("Variance")
                {
                    Converter = EqualConverter.Instance,
                    ConverterParameter = "negative"
                });
                grid.Children.Add(negativeVarianceText);

                var varianceText = new TextBlock
                {
                    FontWeight = FontWeight.Bold,
                    FontSize = 15,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // This sits in the same column as the red block, and the two are told apart only
                // by visibility, not by position.
                Grid.SetColumn(varianceText, 4);
                varianceText.Bind(TextBlock.TextProperty, new Binding("Variance") { StringFormat = "{0:F2}" });
                // Shown whenever the red one is hidden ("!Variance" would negate the number before
                // the converter saw it).
                varianceText.Bind(Visual.IsVisibleProperty, new Binding("!IsVisible") { Source = negativeVarianceText });
                grid.Children.Add(varianceText);

                // The border is the row's root element, so returning it hands back the whole tree.
                return border;
            }
        }
    }
}
