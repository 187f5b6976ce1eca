/*
 * Builds the license settings page in code as a vertical stack: a title and subtitle, three cards
 * (current license, online activation, offline activation), then a status line. Every changing
 * value and every button action is a binding by path against the control's DataContext, so the
 * page shows no license data and runs no commands until a view model with those members is
 * attached. Colors and fonts come from dynamic resource lookups and follow resource changes at
 * runtime. Small static helpers create labels, values, cards, hints and buttons, so each row or
 * action is a single call.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using JalteTia.Infrastructure;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

public partial class LicenseSettingsView : UserControl
{
    /// <summary>
    /// The whole tree is built once and assigned as Content. Its bindings resolve only after a
    /// DataContext is in place.
    /// </summary>
    public LicenseSettingsView() => Content = SettingsPageBuilder.BuildContent(null!);

    /* Out of the build: handlers of the single-VM settings page (SettingsPageViewModel with
       MachineId and OpenActivationHelpAsync), which is not built; no view wires them.

    /// <summary>
    /// The returned task is discarded, so the handler returns at once and does not wait for the
    /// help to open.
    /// </summary>
    private void OpenActivationHelpAsync(object? sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsPageViewModel vm)
            _ = vm.OpenActivationHelpAsync();
    }

    /// <summary>
    /// async void because event handlers must return void. The copy runs only when a view model is
    /// attached and MachineId is non-empty.
    /// </summary>
    private async void CopyMachineIdAsync(object? sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsPageViewModel vm && !string.IsNullOrEmpty(vm.MachineId))
        {
            var topLevel = Avalonia.Controls.TopLevel.GetTopLevel(this);
            // Clipboard can be null, for example before the control is attached to a window. In
            // that case nothing is copied and no error is raised.
            if (topLevel?.Clipboard is { } clipboard)
                await Avalonia.Input.ClipboardExtensions.SetTextAsync(clipboard, vm.MachineId);
        }
    }
    */

    private partial class SettingsPageBuilder
    {
        /// <summary>
        /// Children are added in display order, and the root's Spacing of 20 separates the title,
        /// subtitle, cards and status line. The returned object is the root StackPanel.
        /// </summary>
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            var root = new StackPanel { Spacing = 20 };

            var title = new TextBlock { Text = "License", FontSize = 22, FontWeight = FontWeight.Bold };
            BindResource(title, TextBlock.FontFamilyProperty, "FontDisplay");
            root.Children.Add(title);

            var subtitle = new TextBlock { Text = "View current license and activate offline." };
            BindResource(subtitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            root.Children.Add(subtitle);

            var currentPanel = new StackPanel { Spacing = 10 };
            currentPanel.Children.Add(CreateHeader("Current License"));

            // The label column is fixed at 160 and the values take the rest. The five Auto rows
            // match row indices 0 to 4 used below, so a new field needs another row definition as
            // well.
            var licenseGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("160,*"),
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto")
            };
            AddLabel(licenseGrid, 0, "Tier");
            // AddValue returns the created TextBlock, so styling such as bold weight can be set in
            // the same statement.
            AddValue(licenseGrid, 0, "TierText").FontWeight = FontWeight.Bold;
            AddLabel(licenseGrid, 1, "Licensed To");
            AddValue(licenseGrid, 1, "LicensedTo").FontWeight = FontWeight.Bold;
            AddLabel(licenseGrid, 2, "Expires");
            AddValue(licenseGrid, 2, "ExpiresAtText").FontWeight = FontWeight.Bold;
            AddLabel(licenseGrid, 3, "Modules");
            // A module list can be long, so it wraps inside the star column instead of running
            // past it.
            AddValue(licenseGrid, 3, "ModulesText").TextWrapping = TextWrapping.Wrap;
            AddLabel(licenseGrid, 4, "Status");

            // Row 4 holds a horizontal panel instead of a single value, so the status word and the
            // reason sit side by side in the value column.
            var statusPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Margin = new Thickness(0, 4)
            };
            Grid.SetRow(statusPanel, 4);
            Grid.SetColumn(statusPanel, 1);

            // These two brushes are fixed values rather than resource lookups, so they do not
            // change with the theme.
            var validText = new TextBlock
            {
                Text = "Valid",
                Foreground = new ImmutableSolidColorBrush(0xFF16A34A),
                FontWeight = FontWeight.Bold
            };
            validText.Bind(Visual.IsVisibleProperty, new Binding("IsValid"));
            statusPanel.Children.Add(validText);

            var invalidText = new TextBlock
            {
                Text = "Invalid",
                Foreground = new ImmutableSolidColorBrush(0xFFDC2626),
                FontWeight = FontWeight.Bold
            };
            // The leading ! negates the bound value. When IsValid is a bool, exactly one of Valid
            // and Invalid is visible.
            invalidText.Bind(Visual.IsVisibleProperty, new Binding("!IsValid"));
            statusPanel.Children.Add(invalidText);

            var reasonText = new TextBlock();
            reasonText.Bind(TextBlock.TextProperty, new Binding("InvalidReason"));
            BindResource(reasonText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            // The reason is hidden when InvalidReason is null or empty, so no empty element sits
            // beside the status word.
            reasonText.Bind(Visual.IsVisibleProperty, new Binding("InvalidReason") { Converter = StringConverters.IsNotNullOrEmpty });
            statusPanel.Children.Add(reasonText);

            licenseGrid.Children.Add(statusPanel);
            currentPanel.Children.Add(licenseGrid);

            var licenseActions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            licenseActions.Children.Add(CreateButton("outline", "Reload", "ReloadCommand", 120));
            licenseActions.Children.Add(CreateButton("outline", "Refresh SDC licence", "RefreshSdcLicenseCommand", 200));
            currentPanel.Children.Add(licenseActions);

            root.Children.Add(CreateCard(currentPanel));

            var onlinePanel = new StackPanel { Spacing = 10 };
            onlinePanel.Children.Add(CreateHeader("Activate Online"));
            onlinePanel.Children.Add(CreateHint("Enter an activation code provided by your vendor."));

            // The watermark is only a placeholder. Nothing here masks or checks the input. Text
            // goes to ActivationCode through the TextBox's default two-way binding.
            var activationCodeBox = new TextBox { Watermark = "XXXX-XXXX-XXXX-XXXX" };
            activationCodeBox.Classes.Add("form-input");
            activationCodeBox.Bind(TextBox.TextProperty, new Binding("ActivationCode"));
            onlinePanel.Children.Add(activationCodeBox);

            onlinePanel.Children.Add(CreateButton("primary", "Activate Online", "ActivateOnlineCommand", 200));

            root.Children.Add(CreateCard(onlinePanel));

            var offlinePanel = new StackPanel { Spacing = 10 };
            offlinePanel.Children.Add(CreateHeader("Activate Offline"));
            offlinePanel.Children.Add(CreateHint("Pick a license file (.dat / .pfx / .json) provided by your vendor."));

            // Column 1 is an empty 8-pixel gap. The path box in column 0 fills the remaining
            // width, and the button in column 2 takes its own size.
            var fileGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,8,Auto") };

            // Because the box is read-only, the path shown changes only through LicenseFilePath on
            // the view model, for example after the Browse command sets it.
            var licenseFileBox = new TextBox { Watermark = "No file selected", IsReadOnly = true };
            Grid.SetColumn(licenseFileBox, 0);
            licenseFileBox.Classes.Add("form-input");
            licenseFileBox.Bind(TextBox.TextProperty, new Binding("LicenseFilePath"));
            fileGrid.Children.Add(licenseFileBox);

            var browseButton = CreateButton("outline", "Browse...", "BrowseLicenseFileCommand", 120);
            Grid.SetColumn(browseButton, 2);
            fileGrid.Children.Add(browseButton);

            offlinePanel.Children.Add(fileGrid);
            offlinePanel.Children.Add(CreateButton("primary", "Activate Offline", "ActivateOfflineCommand", 200));

            root.Children.Add(CreateCard(offlinePanel));

            // This is the last element on the page. It wraps long messages and is hidden whenever
            // StatusMessage is null or empty.
            var statusMessage = new TextBlock { FontWeight = FontWeight.Bold, TextWrapping = TextWrapping.Wrap };
            statusMessage.Bind(TextBlock.TextProperty, new Binding("StatusMessage"));
            BindResource(statusMessage, TextBlock.ForegroundProperty, "AccentBrush");
            statusMessage.Bind(Visual.IsVisibleProperty, new Binding("StatusMessage") { Converter = StringConverters.IsNotNullOrEmpty });
            root.Children.Add(statusMessage);

            return root;
        }

        /// <summary>
        /// A DynamicResourceExtension binding looks the key up again when the resources in scope
        /// change, so targets follow a theme switch without being rebuilt.
        /// </summary>
        private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
        {
            target.Bind(property, new DynamicResourceExtension(key));
        }

        /// <summary>
        /// Every card gets the same rounded corners of 12, inner padding of 20 and the BgCardBrush
        /// background, so all three sections look alike.
        /// </summary>
        private static Border CreateCard(Control content)
        {
            var card = new Border
            {
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Child = content
            };
            BindResource(card, Border.BackgroundProperty, "BgCardBrush");
            return card;
        }

        private static TextBlock CreateHeader(string text) =>
            new TextBlock { Text = text, FontSize = 16, FontWeight = FontWeight.Bold };

        /// <summary>
        /// Hints are smaller, wrapped text in the tertiary brush, which sets them apart from the
        /// bold headers above them.
        /// </summary>
        private static TextBlock CreateHint(string text)
        {
            var hint = new TextBlock { Text = text, FontSize = 12, TextWrapping = TextWrapping.Wrap };
            BindResource(hint, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            return hint;
        }

        /// <summary>
        /// The vertical margin of 4 matches AddValue, so a label and its value line up in the same
        /// Auto row.
        /// </summary>
        private static TextBlock AddLabel(Grid grid, int row, string text)
        {
            var label = new TextBlock { Text = text, Margin = new Thickness(0, 4) };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            BindResource(label, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            grid.Children.Add(label);
            return label;
        }

        /// <summary>
        /// The path resolves against the inherited DataContext. TextBlock.Text binds one-way by
        /// default, so values only flow from the view model to the screen.
        /// </summary>
        private static TextBlock AddValue(Grid grid, int row, string path)
        {
            var value = new TextBlock { Margin = new Thickness(0, 4) };
            Grid.SetRow(value, row);
            Grid.SetColumn(value, 1);
            value.Bind(TextBlock.TextProperty, new Binding(path));
            grid.Children.Add(value);
            return value;
        }

        /// <summary>
        /// The command is bound by path, so the button's enabled state and click action both come
        /// from the view model's command. The fixed width keeps each button's size independent of
        /// its label length.
        /// </summary>
        private static Button CreateButton(string styleClass, string content, string commandPath, double width)
        {
            var button = new Button { Content = content, Width = width };
            button.Classes.Add(styleClass);
            button.Bind(Button.CommandProperty, new Binding(commandPath));
            return button;
        }
    }
}
