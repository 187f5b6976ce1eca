/*
 * Builds the factory-reset settings page entirely in code: a title, a highlighted warning, a
 * confirmation text box, the reset button and an error line, stacked vertically. Every data
 * binding resolves against the view model inherited as DataContext, which must expose
 * ConfirmationText, ResetCommand, CanReset and ErrorMessage. Colours and the display font come
 * from dynamic theme resources, so they follow theme changes at runtime.
 */
#pragma warning disable
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Metadata;
namespace JalteTia.Views.Pages;

public partial class FactoryResetSettingsView : UserControl
{
    /// <summary>
    /// The control tree is created once, at construction; no DataContext is set here, so bindings
    /// stay unresolved until a parent supplies one.
    /// </summary>
    public FactoryResetSettingsView() => Content = SettingsPageBuilder.BuildContent(null!);

    private partial class SettingsPageBuilder
    {
        public static object BuildContent(global::System.IServiceProvider serviceProvider)
        {
            // Each call creates a new binding that listens for INotifyPropertyChanged on the data
            // context, so the controls follow view-model changes.
            static Binding CreateBinding(string property) => new(property);

            // Children render top to bottom in the order they are added, 20 units apart.
            var root = new StackPanel { Spacing = 20 };

            var title = new TextBlock
            {
                Text = "Factory Reset",
                FontSize = 22,
                FontWeight = FontWeight.Bold
            };
            // Dynamic resources are looked up through the element tree and re-applied whenever the
            // resource changes; an unknown key leaves the property at its default.
            title.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("FontDisplay"));
            title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("DangerBrush"));
            root.Children.Add(title);

            var warningBorder = new Border
            {
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(20)
            };
            warningBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DangerBgBrush"));
            var warningText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontWeight = FontWeight.Bold,
                Text = "This will delete ALL data including products, invoices, customers, and settings. This action cannot be undone."
            };
            warningText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("DangerBrush"));
            warningBorder.Child = warningText;
            root.Children.Add(warningBorder);

            var confirmationPanel = new StackPanel { Spacing = 6 };
            var confirmationLabel = new TextBlock
            {
                Text = "Type RESET to confirm",
                FontSize = 14,
                FontWeight = FontWeight.Bold
            };
            confirmationLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            confirmationPanel.Children.Add(confirmationLabel);

            var confirmationBox = new TextBox
            {
                Width = 200,
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = 18,
                FontWeight = FontWeight.Bold
            };
            confirmationBox.Classes.Add("form-input");
            // TextBox.Text binds two-way by default, so each keystroke is written back to
            // ConfirmationText, letting the view model recompute CanReset.
            confirmationBox.Bind(TextBox.TextProperty, CreateBinding("ConfirmationText"));
            confirmationBox.Bind(TextBox.FontFamilyProperty, new DynamicResourceExtension("FontDisplay"));
            confirmationPanel.Children.Add(confirmationBox);
            root.Children.Add(confirmationPanel);

            // Foreground is a fixed white rather than a theme resource, so the label contrasts
            // with the DangerBrush background in any theme.
            var resetButton = new Button
            {
                Content = "Factory Reset",
                Foreground = new ImmutableSolidColorBrush(Colors.White),
                FontWeight = FontWeight.Bold,
                FontSize = 16,
                Height = 52,
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(24, 0),
                Width = 200,
                HorizontalAlignment = HorizontalAlignment.Left,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            resetButton.Bind(Button.CommandProperty, CreateBinding("ResetCommand"));
            // This view never compares the typed text with "RESET"; whether the button can be
            // pressed depends entirely on the view model's CanReset and ResetCommand.
            resetButton.Bind(Button.IsEnabledProperty, CreateBinding("CanReset"));
            resetButton.Bind(Button.BackgroundProperty, new DynamicResourceExtension("DangerBrush"));
            root.Children.Add(resetButton);

            var errorText = new TextBlock { FontWeight = FontWeight.Bold };
            // The error line has no fixed text; it shows only what the view model puts in
            // ErrorMessage.
            errorText.Bind(TextBlock.TextProperty, CreateBinding("ErrorMessage"));
            errorText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("DangerBrush"));
            var errorVisibility = CreateBinding("ErrorMessage");
            // The converter yields false for null or "", so the block is hidden and leaves no gap
            // in the stack; any non-empty message such as "x" makes it visible.
            errorVisibility.Converter = StringConverters.IsNotNullOrEmpty;
            errorText.Bind(TextBlock.IsVisibleProperty, errorVisibility);
            root.Children.Add(errorText);

            return root;
        }
    }
}
