/*
 * Builds the kitchen printer settings page in code rather than markup, as one vertical stack
 * holding a title, a description, a section for each of two stations, a save button and a status
 * line. Every data binding is a relative path resolved against the DataContext the page inherits,
 * so its view model must expose Kitchen, Bar, SaveCommand and StatusMessage. Fonts and brushes
 * come from dynamic resources and follow later resource changes. The constructor runs the nested
 * builder once and sets the result as the page's content.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using JalteTia.Views.Controls;
using System;

namespace JalteTia.Views.Pages;

public partial class KitchenPrinterSettingsView : UserControl
{
    /// <summary>
    /// The tree is built once per page instance; because the bindings are path-based, a DataContext
    /// assigned afterwards still reaches every control.
    /// </summary>
    public KitchenPrinterSettingsView() => Content = SettingsPageBuilder.BuildContent(null!);

    private class SettingsPageBuilder
    {
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            var panel = new StackPanel
            {
                Spacing = 20.0
            };

            var title = new TextBlock
            {
                Text = "Kitchen Printers",
                FontSize = 22.0,
                FontWeight = FontWeight.Bold
            };
            // A dynamic resource is looked up by key at runtime and re-applied if the resource
            // dictionary changes, unlike a fixed value set here.
            title.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("FontDisplay"));
            panel.Children.Add(title);

            var description = new TextBlock
            {
                Text = "Configure printers for kitchen and bar station routing."
            };
            description.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            panel.Children.Add(description);

            panel.Children.Add(new TextBlock
            {
                Text = "Kitchen Station",
                FontSize = 16.0,
                FontWeight = FontWeight.Bold
            });

            var kitchenPrinter = new PrinterConnectionView
            {
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // Each PrinterConnectionView takes its own DataContext from a property on the page's
            // view model, so one control type serves both stations. Its inner bindings resolve
            // against Kitchen rather than the page.
            kitchenPrinter.Bind(StyledElement.DataContextProperty, new Binding("Kitchen"));
            panel.Children.Add(kitchenPrinter);

            // A one-unit-high border with only a background acts as the horizontal divider between
            // the two station sections.
            panel.Children.Add(new Border
            {
                Height = 1.0,
                Background = new ImmutableSolidColorBrush(0x10000000u)
            });

            panel.Children.Add(new TextBlock
            {
                Text = "Bar Station",
                FontSize = 16.0,
                FontWeight = FontWeight.Bold
            });

            var barPrinter = new PrinterConnectionView
            {
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // Same control as the kitchen one, pointed at Bar, so edits here stay separate from the
            // kitchen settings.
            barPrinter.Bind(StyledElement.DataContextProperty, new Binding("Bar"));
            panel.Children.Add(barPrinter);

            var saveButton = new Button
            {
                Content = "Save",
                Width = 120.0
            };
            saveButton.Classes.Add("primary");
            // The button's enabled state follows the bound command's CanExecute, so no separate
            // IsEnabled binding is needed.
            saveButton.Bind(Button.CommandProperty, new Binding("SaveCommand"));
            panel.Children.Add(saveButton);

            var status = new TextBlock
            {
                FontWeight = FontWeight.Bold
            };
            status.Bind(TextBlock.TextProperty, new Binding("StatusMessage"));
            status.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentBrush"));
            // With this converter the status line is hidden whenever StatusMessage is null or
            // empty, and shown as soon as the view model sets text.
            status.Bind(Visual.IsVisibleProperty, new Binding("StatusMessage")
            {
                Converter = StringConverters.IsNotNullOrEmpty
            });
            panel.Children.Add(status);

            return panel;
        }
    }
}
