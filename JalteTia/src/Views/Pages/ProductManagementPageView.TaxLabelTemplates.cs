/*
 * Builds Avalonia control trees in code with no shared state: one factory returns an empty wrap
 * panel, the other returns a selectable card. The card is a bold checkbox whose tick is bound to
 * IsSelected, with Label in bold followed by Name and Rate in a muted brush.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace JalteTia.Views.Pages;

public partial class ProductManagementPageView : UserControl
{
    private partial class ProductManagementPageXamlBuilder
    {
        /// <summary>
        /// Each call returns a new, empty WrapPanel.
        /// </summary>
        public static object BuildWrapPanelRoot(IServiceProvider serviceProvider)
        {
            WrapPanel result = new WrapPanel();
            return result;
        }

        /// <summary>
        /// Each call builds a fresh card, so its bindings resolve against whatever data context it
        /// receives.
        /// </summary>
        public static object BuildToggleCardBorder(IServiceProvider serviceProvider)
        {
            Border border = new Border();
            // Right and bottom margins only, so wrapped cards are spaced apart without an outer
            // offset.
            border.Margin = new Thickness(0.0, 0.0, 8.0, 6.0);

            CheckBox checkBox = new CheckBox();
            border.Child = checkBox;
            checkBox.Bind(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
            checkBox.FontWeight = FontWeight.Bold;
            checkBox.FontSize = 14.0;

            StackPanel stackPanel = new StackPanel();
            checkBox.Content = stackPanel;
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.Spacing = 4.0;

            TextBlock labelText = new TextBlock();
            stackPanel.Children.Add(labelText);
            labelText.Bind(TextBlock.TextProperty, new Binding("Label"));
            labelText.FontWeight = FontWeight.Bold;

            TextBlock detailText = new TextBlock();
            stackPanel.Children.Add(detailText);
            // A dynamic resource lets the brush follow theme changes at runtime.
            detailText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));

            Run nameRun = new Run();
            nameRun.Bind(Run.TextProperty, new Binding("Name"));
            detailText.Inlines!.Add(nameRun);
            detailText.Inlines.Add(new Run(" "));

            Run rateRun = new Run();
            // With Name "VAT" and Rate 20, the line reads "VAT  (20%)", with two spaces: the
            // literal run plus the format's leading space.
            rateRun.Bind(Run.TextProperty, new Binding("Rate") { StringFormat = " ({0}%)" });
            detailText.Inlines.Add(rateRun);

            return border;
        }
    }
}
