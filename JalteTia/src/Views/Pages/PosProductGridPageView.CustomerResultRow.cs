/*
 * Builds one clickable row for a customer search result list, as an outlined button whose content
 * is a horizontal stack of the customer's name and tax ID. Both texts bind to properties of the
 * row's data item. Clicking runs a selection command taken from the enclosing ItemsControl's data
 * context and passes the item itself as the command parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace JalteTia.Views.Pages;

public partial class PosProductGridPageView : UserControl
{
    private partial class PageViewBuilders
    {
        public static object BuildCustomerResultRow(IServiceProvider serviceProvider)
        {
            var button = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 2, 0, 2),
                Padding = new Thickness(12, 8, 12, 8),
                Height = 42
            };
            button.Classes.Add("outline");
            // The row's own DataContext is the customer item, so the command is found by walking
            // up to the nearest ItemsControl ancestor and reading its DataContext.
            button.Bind(Button.CommandProperty, new Binding("DataContext.SelectCustomerFromSearchCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // A path-less binding passes the whole current DataContext, the customer item, as the
            // parameter.
            button.Bind(Button.CommandParameterProperty, new Binding());

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12
            };
            button.Content = panel;

            var nameText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            panel.Children.Add(nameText);

            var taxIdText = new TextBlock
            {
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center
            };
            taxIdText.Bind(TextBlock.TextProperty, new Binding("TaxId"));
            // Binding to the resource observable lets the foreground follow later changes to
            // AccentBrush instead of reading it once.
            taxIdText.Bind(TextBlock.ForegroundProperty, taxIdText.GetResourceObservable("AccentBrush"));
            panel.Children.Add(taxIdText);

            return button;
        }
    }
}
