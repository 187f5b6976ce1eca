/*
 * Builds one stock row in code: a 56-pixel Border with a bottom divider, holding a six-column grid
 * whose texts and visibilities are all bindings against the row's data context item. The item's
 * Status value drives both a tinted background layer and which status label shows, through
 * StatusIs. The Adjust button instead reads its command and visibility from the enclosing
 * ItemsControl's data context, and it passes the row item as the command parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using JalteTia.Converters;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

public partial class InventoryManagementPageView : UserControl
{
    private partial class InventoryPageBuilder
    {
        // Builds one row of the stock overview list.
        public static object BuildStockRow(IServiceProvider serviceProvider)
        {
            // Only the bottom edge has thickness, so stacked rows are separated by a single thin
            // line.
            var row = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0x08000000),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Height = 56
            };

            // Column 0 takes the remaining width for the name, then fixed widths follow for unit
            // (100), current stock (120), minimum (110), status (90) and actions (160); the
            // indices used below follow this order.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,100,120,110,90,160"),
                VerticalAlignment = VerticalAlignment.Center
            };
            row.Child = grid;

            // The highlight layers are added before the texts, so they render beneath them.
            // Spanning all six columns tints the whole row, and disabling hit testing keeps them
            // from swallowing clicks meant for the button.
            var lowHighlight = new Border
            {
                Background = new ImmutableSolidColorBrush(0x18FACC15),
                IsHitTestVisible = false
            };
            Grid.SetColumnSpan(lowHighlight, 6);
            // This layer shares the status value "1" with the "Low" label, so the tint and the
            // label appear together.
            lowHighlight.Bind(Visual.IsVisibleProperty, StatusIs("1"));
            grid.Children.Add(lowHighlight);

            var outHighlight = new Border
            {
                Background = new ImmutableSolidColorBrush(0x18EF4444),
                IsHitTestVisible = false
            };
            Grid.SetColumnSpan(outHighlight, 6);
            // This layer pairs with the "Out" label through the status value "2".
            outHighlight.Bind(Visual.IsVisibleProperty, StatusIs("2"));
            grid.Children.Add(outHighlight);

            var name = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 16,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(20, 0, 20, 0),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(name, 0);
            // A binding with no source resolves against the inherited DataContext, which is the
            // item this row displays.
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            grid.Children.Add(name);

            grid.Children.Add(ValueText(1, new Binding("Unit")));
            // F2 shows two decimals, so 3.5 displays as "3.50".
            grid.Children.Add(ValueText(2, new Binding("CurrentStock") { StringFormat = "{0:F2}" }));
            grid.Children.Add(ValueText(3, new Binding("MinStockLevel") { StringFormat = "{0:F2}" }));

            // All three labels share column 4, and each is visible only when StatusIs matches its
            // own value, so they take turns in one cell.
            grid.Children.Add(StatusText("OK", 0xFF16A34A, "0"));
            grid.Children.Add(StatusText("Low", 0xFFD97706, "1"));
            grid.Children.Add(StatusText("Out", 0xFFDC2626, "2"));

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(actions, 5);

            var adjust = new Button
            {
                Content = "Adjust",
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                Height = 38,
                Padding = new Thickness(14, 6, 14, 6)
            };
            adjust.Classes.Add("outline");
            // When the page's CanWriteCatalog is false, the button is hidden rather than disabled.
            adjust.Bind(Visual.IsVisibleProperty, FromPage("CanWriteCatalog"));
            adjust.Bind(Button.CommandProperty, FromPage("OpenAdjustFormCommand"));
            // An empty binding passes the whole row item, so the command knows which item to
            // adjust.
            adjust.Bind(Button.CommandParameterProperty, new Binding());
            actions.Children.Add(adjust);

            grid.Children.Add(actions);

            return row;
        }

        /// <summary>
        /// Creates a bold text, places it in the given column, and binds its text; it is shared by
        /// the unit and both stock figures.
        /// </summary>
        private static TextBlock ValueText(int column, Binding binding)
        {
            var text = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(text, column);
            text.Bind(TextBlock.TextProperty, binding);
            return text;
        }

        private static TextBlock StatusText(string label, uint color, string status)
        {
            var text = new TextBlock
            {
                Text = label,
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                Foreground = new ImmutableSolidColorBrush(color),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(text, 4);
            text.Bind(Visual.IsVisibleProperty, StatusIs(status));
            return text;
        }

        /// <summary>
        /// Binds Status through EqualConverter, with the expected value as the parameter, and the
        /// result feeds IsVisible.
        /// </summary>
        private static Binding StatusIs(string status) => new Binding("Status")
        {
            Converter = EqualConverter.Instance,
            ConverterParameter = status
        };

        /// <summary>
        /// Walks up to the nearest ItemsControl and reads from its DataContext, because the row's
        /// own DataContext is the item and does not carry page-level members.
        /// </summary>
        private static Binding FromPage(string path) => new Binding("DataContext." + path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        };
    }
}
