/*
 * Builds the connection settings page entirely in code: a vertical form of labelled text boxes for
 * host, port, check interval and PIN, a row of command buttons, and a status line. Each input and
 * button binds by property name to whatever DataContext the control inherits, so the page holds no
 * state of its own and the view model does all reading, writing and command work. Fonts and
 * brushes come from dynamic resource keys rather than fixed values.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace JalteTia.Views.Pages;

public partial class ConnectionSettingsView : UserControl
{
    /// <summary>
    /// The tree is built once, at construction, before any DataContext exists; the bindings resolve
    /// later, when a DataContext is set on or inherited by this control.
    /// </summary>
    public ConnectionSettingsView() => Content = SettingsPageBuilder.BuildContent(null!);

    private partial class SettingsPageBuilder
    {
        /// <summary>
        /// Children are added to each panel in display order, so moving an Add call moves that
        /// element on screen.
        /// </summary>
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            // A dynamic resource is looked up by key through the ancestors' and application
            // resources, and it updates if that resource is replaced, for example on a theme
            // change.
            static IBinding Resource(string key) => new DynamicResourceExtension(key);

            // Every binding here is a single-property path against the inherited DataContext, so
            // the view refreshes when the view model raises PropertyChanged.
            static Binding Binding(string path) => new(path);

            // Sections are 20 units apart, while each section's label, input and hint sit 6 units
            // apart in their own inner stack.
            var root = new StackPanel { Spacing = 20d };

            var title = new TextBlock { Text = "Connection" };
            title.Bind(TextBlock.FontFamilyProperty, Resource("FontDisplay"));
            title.FontSize = 22d;
            title.FontWeight = FontWeight.Bold;
            root.Children.Add(title);

            var description = new TextBlock { Text = "Configure SDC connection settings." };
            description.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));
            root.Children.Add(description);

            var hostSection = new StackPanel { Spacing = 6d };
            root.Children.Add(hostSection);

            var hostLabel = new TextBlock
            {
                Text = "SDC Host / IP",
                FontSize = 14d,
                FontWeight = FontWeight.Bold
            };
            hostLabel.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));
            hostSection.Children.Add(hostLabel);

            var hostInput = new TextBox();
            // The form-input class lets shared styles target all four inputs at once.
            hostInput.Classes.Add("form-input");
            hostInput.Bind(TextBox.TextProperty, Binding("SdcHost"));
            // The watermark only shows while the box is empty and is never written to SdcHost, so
            // an empty box sends whatever empty value the binding produces, not "localhost".
            hostInput.Watermark = "localhost";
            hostInput.Width = 280d;
            hostInput.HorizontalAlignment = HorizontalAlignment.Left;
            hostInput.Bind(TextBox.FontFamilyProperty, Resource("FontDisplay"));
            hostInput.FontSize = 18d;
            hostSection.Children.Add(hostInput);

            var hostHint = new TextBlock
            {
                Text = "Hostname or IP of the machine running the SDC. Leave as localhost if it runs on this PC.",
                FontSize = 13d
            };
            hostHint.Bind(TextBlock.ForegroundProperty, Resource("TextTertiaryBrush"));
            hostSection.Children.Add(hostHint);

            var portSection = new StackPanel { Spacing = 6d };
            root.Children.Add(portSection);

            var portLabel = new TextBlock
            {
                Text = "SDC Port",
                FontSize = 14d,
                FontWeight = FontWeight.Bold
            };
            portLabel.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));
            portSection.Children.Add(portLabel);

            var portInput = new TextBox();
            portInput.Classes.Add("form-input");
            // The typed text goes through the binding's default conversion to the view model's
            // SdcPort property, so any parsing and rejection of bad input happens there, not in
            // this view.
            portInput.Bind(TextBox.TextProperty, Binding("SdcPort"));
            portInput.Width = 200d;
            portInput.HorizontalAlignment = HorizontalAlignment.Left;
            portInput.Bind(TextBox.FontFamilyProperty, Resource("FontDisplay"));
            portInput.FontSize = 18d;
            portSection.Children.Add(portInput);

            var intervalSection = new StackPanel { Spacing = 6d };
            root.Children.Add(intervalSection);

            var intervalLabel = new TextBlock
            {
                Text = "Status Check Interval (seconds)",
                FontSize = 14d,
                FontWeight = FontWeight.Bold
            };
            intervalLabel.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));
            intervalSection.Children.Add(intervalLabel);

            var intervalInput = new TextBox();
            intervalInput.Classes.Add("form-input");
            // Same pattern as the port box; per the label, the value is meant in seconds.
            intervalInput.Bind(TextBox.TextProperty, Binding("CheckInterval"));
            intervalInput.Width = 120d;
            intervalInput.HorizontalAlignment = HorizontalAlignment.Left;
            intervalInput.Bind(TextBox.FontFamilyProperty, Resource("FontDisplay"));
            intervalInput.FontSize = 18d;
            intervalSection.Children.Add(intervalInput);

            var pinSection = new StackPanel { Spacing = 6d };
            root.Children.Add(pinSection);

            var pinLabel = new TextBlock
            {
                Text = "SDC PIN",
                FontSize = 14d,
                FontWeight = FontWeight.Bold
            };
            pinLabel.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));
            pinSection.Children.Add(pinLabel);

            // PasswordChar only changes how the text is drawn; SdcPin still receives the
            // characters exactly as typed.
            var pinInput = new TextBox { PasswordChar = '●' };
            pinInput.Classes.Add("form-input");
            pinInput.Bind(TextBox.TextProperty, Binding("SdcPin"));
            pinInput.Width = 120d;
            pinInput.HorizontalAlignment = HorizontalAlignment.Left;
            pinInput.Bind(TextBox.FontFamilyProperty, Resource("FontDisplay"));
            pinInput.FontSize = 18d;
            pinSection.Children.Add(pinInput);

            var buttonRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12d
            };
            root.Children.Add(buttonRow);

            var saveButton = new Button();
            saveButton.Classes.Add("primary");
            saveButton.Content = "Save";
            // Because the Command property is bound, the button's enabled state follows the
            // command's CanExecute, so the view model can disable Save without touching this code.
            saveButton.Bind(Button.CommandProperty, Binding("SaveCommand"));
            saveButton.Width = 120d;
            buttonRow.Children.Add(saveButton);

            var testButton = new Button();
            testButton.Classes.Add("outline");
            testButton.Content = "Test Connection";
            testButton.Bind(Button.CommandProperty, Binding("TestConnectionCommand"));
            buttonRow.Children.Add(testButton);

            // Both report their result in the status line below.
            var verifyPinButton = new Button { Content = "Verify PIN" };
            verifyPinButton.Classes.Add("outline");
            verifyPinButton.Bind(Button.CommandProperty, Binding("VerifySdcPinCommand"));
            buttonRow.Children.Add(verifyPinButton);

            var testInvoiceButton = new Button { Content = "Test invoice" };
            testInvoiceButton.Classes.Add("outline");
            testInvoiceButton.Bind(Button.CommandProperty, Binding("FiscalizeTestInvoiceCommand"));
            buttonRow.Children.Add(testInvoiceButton);

            // The status line needs two bindings on the same path: one supplies the text and the
            // other, through a converter, decides visibility.
            var statusText = new TextBlock();
            statusText.Bind(TextBlock.TextProperty, Binding("StatusMessage"));
            statusText.Bind(TextBlock.ForegroundProperty, Resource("AccentBrush"));
            statusText.FontWeight = FontWeight.Bold;
            var statusVisibility = Binding("StatusMessage");
            // Null or "" gives false, hiding the line so it takes no space in the stack; any text,
            // such as "Connected", gives true and shows it.
            statusVisibility.Converter = StringConverters.IsNotNullOrEmpty;
            statusText.Bind(TextBlock.IsVisibleProperty, statusVisibility);
            root.Children.Add(statusText);

            // The constructor assigns this root panel as the control's Content.
            return root;
        }
    }
}
