/*
 * Builds one row of the cashier list in code rather than markup: a bordered four-column grid whose
 * parts bind to the row's cashier item. The name and role show as text. An Active/Inactive label
 * pair is toggled by the item's IsActive. An Edit button reaches past the row to the enclosing
 * ItemsControl's DataContext for its command and its visibility.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace JalteTia.Views.Pages;

public partial class CashierSettingsView : UserControl
{
    private partial class SettingsPageBuilder
    {
        /// <summary>
        /// Returns the outer Border typed as object. All unsourced bindings below resolve against
        /// whatever DataContext the row is given, so this works only once the row is placed under
        /// an item.
        /// </summary>
        public static object BuildCashierRow(IServiceProvider serviceProvider)
        {
            // Only the bottom edge has thickness, which draws a divider line beneath each row.
            var border = new Border
            {
                Padding = new Thickness(20, 12, 20, 12),
                BorderBrush = new ImmutableSolidColorBrush(0x08000000u),
                BorderThickness = new Thickness(0, 0, 0, 1)
            };

            // The star column takes the width left after the fixed 120, 100 and 80 columns. Those
            // hold the role, the status label and the Edit button.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,120,100,80")
            };
            border.Child = grid;

            var nameText = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            grid.Children.Add(nameText);

            var roleText = new TextBlock
            {
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(roleText, 1);
            roleText.Bind(TextBlock.TextProperty, new Binding("Role"));
            // A dynamic resource rather than a fixed brush, so the color follows resource or theme
            // changes at runtime.
            roleText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            grid.Children.Add(roleText);

            var activeText = new TextBlock
            {
                Text = "Active",
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(activeText, 2);
            activeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentBrush"));
            // Both status labels sit in column 2. Because the second label's visibility goes
            // through the Not converter, a true IsActive shows Active and a false one shows
            // Inactive.
            activeText.Bind(Visual.IsVisibleProperty, new Binding("IsActive"));
            grid.Children.Add(activeText);

            var inactiveText = new TextBlock
            {
                Text = "Inactive",
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(inactiveText, 2);
            inactiveText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
            inactiveText.Bind(Visual.IsVisibleProperty, new Binding("IsActive") { Converter = BoolConverters.Not });
            grid.Children.Add(inactiveText);

            var editButton = new Button
            {
                Content = "Edit",
                Height = 36,
                FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(editButton, 3);
            editButton.Classes.Add("outline");
            // The row's own DataContext is the cashier item, so the command is looked up on the
            // ancestor ItemsControl's DataContext instead.
            editButton.Bind(Button.CommandProperty, new Binding("DataContext.ShowEditFormCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            // A pathless Binding passes the row's cashier item itself as the command parameter.
            editButton.Bind(Button.CommandParameterProperty, new Binding());
            editButton.Bind(Visual.IsVisibleProperty, new Binding("DataContext.CanWriteCashiers")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            grid.Children.Add(editButton);

            return border;
        }
    }
}
