/*
 * Gives rows hover feedback and builds row controls in code rather than XAML. The pointer handlers
 * switch a border between transparent and the alternate surface brush. The builders return a fresh
 * empty wrap panel, a bold check box row, and a parked-cart card. The row bindings give no source,
 * so they resolve against whatever item the row is bound to. The card's two buttons take their
 * commands from the enclosing ItemsControl and pass the row's item as the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using JalteTia.Converters;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

public partial class PosProductGridPageView : UserControl
{
    private void OnGroupItemPointerEnter(object? sender, PointerEventArgs e)
    {
        // Ignores senders that are not Border, so the handler can be attached safely to other
        // element types.
        if (sender is not Border border) return;
        // Only a solid brush with zero alpha is replaced, so a border already showing a visible
        // color keeps it on hover.
        if (border.Background is Avalonia.Media.ISolidColorBrush scb && scb.Color.A == 0)
            border.Background = this.FindResource("BgSurfaceAltBrush") as Avalonia.Media.IBrush;
    }

    private void OnGroupItemPointerLeave(object? sender, PointerEventArgs e)
    {
        if (sender is not Border border) return;
        // Transparency is restored only when the current color equals the BgSurfaceAltColor
        // resource, or the literal fallback when that resource is missing or not a Color. Any
        // other background that was set in between is left as it is.
        if (border.Background is Avalonia.Media.ISolidColorBrush scb &&
            scb.Color == (this.FindResource("BgSurfaceAltColor") is Avalonia.Media.Color c ? c : Avalonia.Media.Color.FromRgb(0xF8, 0xF8, 0xF6)))
            border.Background = Avalonia.Media.Brushes.Transparent;
    }

    private partial class PageViewBuilders
    {
        /// <summary>
        /// Returns a new panel on every call, so each owner gets its own instance.
        /// </summary>
        public static object BuildWrapPanel2(IServiceProvider serviceProvider)
        {
            return new WrapPanel();
        }

        public static object BuildCheckBoxRow(IServiceProvider serviceProvider)
        {
            var labelText = new TextBlock
            {
                FontWeight = FontWeight.Bold
            };
            // None of the bindings set a source, so Label, Name, Rate and IsSelected are read from
            // the row's DataContext.
            labelText.Bind(TextBlock.TextProperty, new Binding("Label"));

            var nameRun = new Run();
            nameRun.Bind(Run.TextProperty, new Binding("Name"));

            var rateRun = new Run();
            // A Rate of 8 is shown as " (8%)", so with the separating space Run the detail reads
            // like "Name (8%)".
            rateRun.Bind(Run.TextProperty, new Binding("Rate") { StringFormat = " ({0}%)" });

            var detailText = new TextBlock
            {
                Inlines = new InlineCollection { nameRun, new Run(" "), rateRun }
            };
            // A dynamic resource lets the foreground follow theme changes without rebuilding the
            // row.
            detailText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };
            content.Children.Add(labelText);
            content.Children.Add(detailText);

            var checkBox = new CheckBox
            {
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                Content = content
            };
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));

            return new Border
            {
                Margin = new Thickness(0, 0, 8, 6),
                Child = checkBox
            };
        }

        public static object BuildParkedCartRow(IServiceProvider serviceProvider)
        {
            var countText = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.Bold
            };
            // An ItemCount of 3 is shown as "3 items".
            countText.Bind(TextBlock.TextProperty, new Binding("ItemCount") { StringFormat = "{0} items" });

            var totalText = new TextBlock
            {
                FontSize = 13
            };
            // MoneyConverter turns the raw Total into display text.
            totalText.Bind(TextBlock.TextProperty, new Binding("Total") { Converter = MoneyConverter.Instance });
            totalText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentBrush"));

            var summary = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            // Column 0 is the star column, so the summary takes whatever width the two buttons
            // leave.
            Grid.SetColumn(summary, 0);
            summary.Children.Add(countText);
            summary.Children.Add(totalText);

            var restoreButton = new Button
            {
                Content = "Restore",
                Height = 40,
                Padding = new Thickness(16, 0),
                Margin = new Thickness(8, 0)
            };
            Grid.SetColumn(restoreButton, 1);
            restoreButton.Classes.Add("primary");
            // The row's DataContext is the parked cart, so the command is looked up on the
            // DataContext of the nearest ancestor ItemsControl.
            restoreButton.Bind(Button.CommandProperty, new Binding("DataContext.RestoreParkedCartCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            // A binding with no path passes the row's own item, which is the parked cart, as the
            // command parameter.
            restoreButton.Bind(Button.CommandParameterProperty, new Binding());

            var cancelButton = new Button
            {
                Width = 40,
                Height = 40,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(0),
                Background = new SolidColorBrush(Color.Parse("#FEE2E2")),
                Foreground = new SolidColorBrush(Color.Parse("#DC2626")),
                Content = "✕",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            Grid.SetColumn(cancelButton, 2);
            // Uses the same ancestor lookup as Restore, so both buttons act on the same cart.
            cancelButton.Bind(Button.CommandProperty, new Binding("DataContext.CancelParkedCartCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            cancelButton.Bind(Button.CommandParameterProperty, new Binding());

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto")
            };
            grid.Children.Add(summary);
            grid.Children.Add(restoreButton);
            grid.Children.Add(cancelButton);

            var card = new Border
            {
                Padding = new Thickness(12),
                Margin = new Thickness(0, 4, 0, 4),
                CornerRadius = new CornerRadius(10),
                Child = grid
            };
            // Uses the same brush that the hover handlers apply, tracked dynamically.
            card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BgSurfaceAltBrush"));

            return card;
        }
    }
}
