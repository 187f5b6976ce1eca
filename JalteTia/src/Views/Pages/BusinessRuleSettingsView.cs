/*
 * Builds the business-rule settings page in code as one vertical stack: a heading, two on/off
 * switches, a percentage box, a save button and a status line. Each interactive control binds by
 * property name to the inherited DataContext, while fonts and brushes come from dynamic resource
 * keys, so theme changes reach the page without rebuilding it. The constructor runs the builder
 * once and uses the returned panel as the view's content.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace JalteTia.Views.Pages;

public partial class BusinessRuleSettingsView : UserControl
{
    public BusinessRuleSettingsView() => Content = SettingsPageBuilder.BuildContent(null!);

    private partial class SettingsPageBuilder
    {
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            var root = new StackPanel { Spacing = 20 };

            var title = new TextBlock
            {
                Text = "Business Rules",
                FontSize = 22,
                FontWeight = FontWeight.Bold
            };
            // A dynamic resource follows its key, so if the "FontDisplay" resource is replaced at
            // runtime the heading font updates too.
            title.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("FontDisplay"));
            root.Children.Add(title);

            var subtitle = new TextBlock { Text = "Configure discount and cart behavior." };
            subtitle.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            root.Children.Add(subtitle);

            // The first argument is the bound property name and the second is the visible caption,
            // so the two can change independently.
            root.Children.Add(CreateToggleRow(
                "DiscountStacking",
                "Allow Discount Stacking"));

            root.Children.Add(CreateToggleRow(
                "ParkedCartCarryOver",
                "Parked Cart Carry Over to Next Shift"));

            var thresholdPanel = new StackPanel { Spacing = 6 };

            var thresholdLabel = new TextBlock
            {
                Text = "Manager Discount Threshold (%)",
                FontSize = 14,
                FontWeight = FontWeight.Bold
            };
            thresholdLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            thresholdPanel.Children.Add(thresholdLabel);

            var thresholdInput = new TextBox
            {
                Width = 120,
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = 18
            };
            thresholdInput.Classes.Add("form-input");
            // TextBox.Text defaults to a two-way binding, so typed text flows back to
            // ManagerDiscountThreshold through Avalonia's string conversion; text that cannot
            // convert is not written to the source.
            thresholdInput.Bind(TextBox.TextProperty, BindTo("ManagerDiscountThreshold"));
            thresholdInput.Bind(TextBox.FontFamilyProperty, new DynamicResourceExtension("FontDisplay"));
            thresholdPanel.Children.Add(thresholdInput);

            var thresholdHint = new TextBlock
            {
                Text = "0 = always require manager PIN for discounts",
                FontSize = 13
            };
            thresholdHint.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
            thresholdPanel.Children.Add(thresholdHint);

            root.Children.Add(thresholdPanel);

            var saveButton = new Button
            {
                Content = "Save",
                Width = 120,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            saveButton.Classes.Add("primary");
            // Binding the command also lets the button's enabled state follow the command's
            // CanExecute.
            saveButton.Bind(Button.CommandProperty, BindTo("SaveCommand"));
            root.Children.Add(saveButton);

            var statusText = new TextBlock { FontWeight = FontWeight.Bold };
            statusText.Bind(TextBlock.TextProperty, BindTo("StatusMessage"));
            statusText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentBrush"));
            // A second binding object is needed because the converter must apply only to
            // visibility; adding it to the text binding would turn the text into a bool.
            var statusVisibility = BindTo("StatusMessage");
            // With this converter, a null or empty message hides the line, e.g. "" gives IsVisible
            // false and "Saved" gives true.
            statusVisibility.Converter = StringConverters.IsNotNullOrEmpty;
            statusText.Bind(TextBlock.IsVisibleProperty, statusVisibility);
            root.Children.Add(statusText);

            return root;
        }

        /// <summary>
        /// Lays out the switch first and its caption to the right, centered vertically against the
        /// switch.
        /// </summary>
        private static StackPanel CreateToggleRow(string property, string label)
        {
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 16
            };

            var toggle = new ToggleSwitch
            {
                OnContent = "On",
                OffContent = "Off"
            };
            // IsChecked binds two-way by default, so flipping the switch writes straight to the
            // named property.
            toggle.Bind(ToggleSwitch.IsCheckedProperty, BindTo(property));
            row.Children.Add(toggle);

            row.Children.Add(new TextBlock
            {
                Text = label,
                VerticalAlignment = VerticalAlignment.Center
            });

            return row;
        }

        /// <summary>
        /// Each call builds a new one-step binding, so callers can set a Converter without
        /// affecting other bindings. It resolves against the inherited DataContext, so updates
        /// only appear if the source raises PropertyChanged.
        /// </summary>
        private static Binding BindTo(string property) => new(property);
    }
}
