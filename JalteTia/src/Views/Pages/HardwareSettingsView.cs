/*
 * Builds the hardware settings page entirely in code as one vertical stack of headings, labeled
 * inputs and buttons for the cash drawer and the customer display. Each input, button and the
 * status line binds by property name to the inherited DataContext, so the view model supplies the
 * lists, selections, commands and messages, and this code keeps no state of its own. Text colors
 * and the title font come from named resources, looked up at run time. The constructor builds the
 * tree once and sets it as Content.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data.Converters;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace JalteTia.Views.Pages;

public partial class HardwareSettingsView : UserControl
{
    /// <summary>
    /// BuildContent never reads its serviceProvider argument, so the null passed here does not
    /// affect the built tree.
    /// </summary>
    public HardwareSettingsView() => Content = SettingsPageBuilder.BuildContent(null!);

    /// <summary>
    /// Holds only static helpers and is never instantiated; it exists to group the page-building
    /// code.
    /// </summary>
    private class SettingsPageBuilder
    {
        /// <summary>
        /// Adds children in display order, so the order of the Add calls is the on-screen order
        /// from top to bottom.
        /// </summary>
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            // Spacing of 20 separates every section; inner panels use smaller spacing of 6 or 12
            // to keep a label close to its control.
            var root = new StackPanel { Spacing = 20.0 };

            var title = new TextBlock
            {
                Text = "Hardware",
                FontSize = 22.0,
                FontWeight = FontWeight.Bold
            };
            // The font is looked up by resource key, so the same key must exist in the application
            // resources for the display font to apply.
            BindResource(title, TextBlock.FontFamilyProperty, "FontDisplay");
            root.Children.Add(title);

            var subtitle = new TextBlock { Text = "Cash drawer and customer display configuration." };
            BindResource(subtitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            root.Children.Add(subtitle);

            root.Children.Add(new TextBlock
            {
                Text = "Cash Drawer",
                FontSize = 16.0,
                FontWeight = FontWeight.Bold,
                Margin = new Thickness(0.0, 12.0, 0.0, 0.0)
            });

            // Each labeled field is its own small stack so that label, control and hint stay
            // grouped under the outer spacing.
            var modePanel = new StackPanel { Spacing = 6.0 };
            modePanel.Children.Add(CreateFieldLabel("Mode"));

            var modeComboBox = new ComboBox
            {
                Width = 260.0,
                Height = 48.0,
                FontSize = 15.0,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            modeComboBox.Bind(ItemsControl.ItemsSourceProperty, CreateBinding("CashDrawerModes"));
            // SelectedItem is matched against the items in CashDrawerModes, so the CashDrawerMode
            // value must be equal to one of them to show as selected.
            modeComboBox.Bind(SelectingItemsControl.SelectedItemProperty, CreateBinding("CashDrawerMode"));
            modePanel.Children.Add(modeComboBox);

            var modeHint = new TextBlock
            {
                Text = "ViaPrinter sends a kick command through the receipt printer. DirectSerial opens a COM port.",
                FontSize = 12.0,
                TextWrapping = TextWrapping.Wrap
            };
            BindResource(modeHint, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            modePanel.Children.Add(modeHint);
            root.Children.Add(modePanel);

            // The serial port field is always visible; its label, not the layout, limits it to the
            // DirectSerial mode.
            var serialPortPanel = new StackPanel { Spacing = 6.0 };
            serialPortPanel.Children.Add(CreateFieldLabel("Serial Port (only for DirectSerial)"));

            var serialPortTextBox = new TextBox
            {
                Watermark = "COM3, COM4, ...",
                Width = 260.0,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            serialPortTextBox.Classes.Add("form-input");
            // Free text with no validation here, so whatever is typed, including an empty string,
            // goes to CashDrawerSerialPort.
            serialPortTextBox.Bind(TextBox.TextProperty, CreateBinding("CashDrawerSerialPort"));
            serialPortPanel.Children.Add(serialPortTextBox);
            root.Children.Add(serialPortPanel);

            var testKickButton = new Button
            {
                Content = "Test Kick",
                Width = 160.0
            };
            testKickButton.Classes.Add("outline");
            testKickButton.Bind(Button.CommandProperty, CreateBinding("TestKickCommand"));
            root.Children.Add(testKickButton);

            // A one-pixel-high Border acts as the divider between the cash drawer and customer
            // display sections.
            root.Children.Add(new Border
            {
                Height = 1.0,
                Background = new ImmutableSolidColorBrush(0x10000000u),
                Margin = new Thickness(0.0, 12.0, 0.0, 0.0)
            });

            root.Children.Add(new TextBlock
            {
                Text = "Customer Display",
                FontSize = 16.0,
                FontWeight = FontWeight.Bold
            });

            var enablePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12.0
            };
            var enableToggle = new ToggleSwitch();
            // The switch's checked state follows CustomerDisplayEnabled, which is a nullable bool
            // on ToggleButton.
            enableToggle.Bind(ToggleButton.IsCheckedProperty, CreateBinding("CustomerDisplayEnabled"));
            enablePanel.Children.Add(enableToggle);
            enablePanel.Children.Add(new TextBlock
            {
                Text = "Enable customer display on second monitor",
                VerticalAlignment = VerticalAlignment.Center
            });
            root.Children.Add(enablePanel);

            var monitorPanel = new StackPanel { Spacing = 6.0 };
            monitorPanel.Children.Add(CreateFieldLabel("Monitor"));

            var monitorComboBox = new ComboBox
            {
                Width = 260.0,
                Height = 48.0,
                FontSize = 15.0,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            monitorComboBox.Bind(ItemsControl.ItemsSourceProperty, CreateBinding("AvailableMonitors"));
            // Selection is by value, not by item: each item's Index is compared with
            // CustomerDisplayMonitorIndex. For example, if the monitors carry Index 0 and 1 and
            // the view model holds 1, the second entry is selected.
            monitorComboBox.Bind(SelectingItemsControl.SelectedValueProperty, CreateBinding("CustomerDisplayMonitorIndex"));
            // SelectedValueBinding and DisplayMemberBinding resolve against each monitor item, not
            // the page's DataContext, so every item needs Index and Label properties.
            monitorComboBox.SelectedValueBinding = CreateBinding("Index");
            monitorComboBox.DisplayMemberBinding = CreateBinding("Label");
            monitorPanel.Children.Add(monitorComboBox);
            root.Children.Add(monitorPanel);

            var actionPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12.0,
                Margin = new Thickness(0.0, 12.0, 0.0, 0.0)
            };

            var saveButton = new Button
            {
                Content = "Save",
                Width = 120.0
            };
            saveButton.Classes.Add("primary");
            // The Save and Reopen Display buttons only bind commands, so whether each is enabled
            // comes from the bound command's CanExecute.
            saveButton.Bind(Button.CommandProperty, CreateBinding("SaveCommand"));
            actionPanel.Children.Add(saveButton);

            var reopenButton = new Button
            {
                Content = "Reopen Display",
                Width = 180.0
            };
            reopenButton.Classes.Add("outline");
            reopenButton.Bind(Button.CommandProperty, CreateBinding("ReopenDisplayCommand"));
            actionPanel.Children.Add(reopenButton);
            root.Children.Add(actionPanel);

            var tip = new TextBlock
            {
                Text = "Tip: Double-click the customer display window to close it. Drag with left mouse button to move it between monitors.",
                FontSize = 12.0,
                TextWrapping = TextWrapping.Wrap
            };
            BindResource(tip, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            root.Children.Add(tip);

            // The status line shows StatusMessage in the accent brush and takes space only while
            // there is a message.
            var status = new TextBlock { FontWeight = FontWeight.Bold };
            status.Bind(TextBlock.TextProperty, CreateBinding("StatusMessage"));
            BindResource(status, TextBlock.ForegroundProperty, "AccentBrush");
            var statusVisibility = CreateBinding("StatusMessage");
            // IsNotNullOrEmpty turns the same string into visibility: null or "" hides the block,
            // while any text such as "Saved" shows it.
            statusVisibility.Converter = StringConverters.IsNotNullOrEmpty;
            status.Bind(Visual.IsVisibleProperty, statusVisibility);
            root.Children.Add(status);

            return root;
        }

        /// <summary>
        /// Shared by the Mode, Serial Port and Monitor fields so that all field labels have the
        /// same size, weight and secondary color.
        /// </summary>
        private static TextBlock CreateFieldLabel(string text)
        {
            var label = new TextBlock
            {
                Text = text,
                FontSize = 14.0,
                FontWeight = FontWeight.Bold
            };
            BindResource(label, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            return label;
        }

        /// <summary>
        /// Binds to an observable of the resource instead of reading it once, so the property picks
        /// up the value after the control finds the resource in its tree and tracks later changes
        /// to it.
        /// </summary>
        private static void BindResource(Control control, AvaloniaProperty property, string key)
        {
            control.Bind(property, control.GetResourceObservable(key));
        }

        /// <summary>
        /// A Binding built from only a path has no explicit source, so it resolves against the
        /// control's DataContext.
        /// </summary>
        private static Binding CreateBinding(string property)
        {
            return new Binding(property);
        }
    }
}
