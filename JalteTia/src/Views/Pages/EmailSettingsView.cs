/*
 * Builds the SMTP email settings form entirely in code and installs it as the control's content.
 * The nested builder stacks a header, the host and port row, the credential fields, an SSL switch,
 * the sender fields, a save button and a status line into one vertical panel. Every input binds by
 * property name only, so values are read from and written back to whatever DataContext the view
 * ends up with.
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

namespace JalteTia.Views.Pages;

public partial class EmailSettingsView : UserControl
{
    /// <summary>
    /// The form is built once, here. Its bindings have no explicit source, so they start resolving
    /// when a DataContext reaches the control.
    /// </summary>
    public EmailSettingsView() => Content = SettingsPageBuilder.BuildContent(null!);

    private partial class SettingsPageBuilder
    {
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            // A binding with only a path resolves against the DataContext. TextBox.Text and
            // ToggleButton.IsChecked default to two-way, so user edits flow back to the named
            // property.
            static Binding BindTo(string property) => new(property);

            static TextBlock FieldLabel(string text)
            {
                var label = new TextBlock
                {
                    Text = text,
                    FontSize = 14,
                    FontWeight = FontWeight.Bold
                };
                // A dynamic resource lookup searches the control's ancestors once it is in the
                // tree, and it follows later changes to that resource.
                label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
                return label;
            }

            static TextBox FormInput(string property)
            {
                var input = new TextBox();
                // The style class lets any style with a .form-input selector restyle all of these
                // boxes at once.
                input.Classes.Add("form-input");
                input.Bind(TextBox.TextProperty, BindTo(property));
                return input;
            }

            // The spacing of 20 separates every top-level section; the header and subtitle are
            // spaced the same way.
            var root = new StackPanel { Spacing = 20 };

            // Page header
            var header = new TextBlock { Text = "Email (SMTP)" };
            header.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("FontDisplay"));
            header.FontSize = 22;
            header.FontWeight = FontWeight.Bold;
            root.Children.Add(header);

            var subtitle = new TextBlock { Text = "Configure SMTP for email receipts." };
            subtitle.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            root.Children.Add(subtitle);

            // SMTP host and port
            var hostGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 0, 0, 0)
            };
            root.Children.Add(hostGrid);

            var hostPanel = new StackPanel { Spacing = 6 };
            // Column 0 is the star column, so the host box takes all width left over after the
            // port column.
            Grid.SetColumn(hostPanel, 0);
            hostPanel.Children.Add(FieldLabel("SMTP Host"));
            var hostInput = FormInput("SmtpHost");
            hostInput.Watermark = "smtp.gmail.com";
            hostPanel.Children.Add(hostInput);
            hostGrid.Children.Add(hostPanel);

            // The Auto column sizes to this panel: the 100-wide port box plus the 16 left margin
            // gives 116.
            var portPanel = new StackPanel { Spacing = 6, Margin = new Thickness(16, 0, 0, 0) };
            Grid.SetColumn(portPanel, 1);
            portPanel.Children.Add(FieldLabel("Port"));
            var portInput = FormInput("SmtpPort");
            portInput.Width = 100;
            portPanel.Children.Add(portInput);
            hostGrid.Children.Add(portPanel);

            // Credentials
            var usernamePanel = new StackPanel { Spacing = 6 };
            usernamePanel.Children.Add(FieldLabel("Username"));
            usernamePanel.Children.Add(FormInput("SmtpUsername"));
            root.Children.Add(usernamePanel);

            var passwordPanel = new StackPanel { Spacing = 6 };
            passwordPanel.Children.Add(FieldLabel("Password"));
            var passwordInput = FormInput("SmtpPassword");
            // The mask only changes what is drawn; the bound SmtpPassword value still receives the
            // typed text unchanged.
            passwordInput.PasswordChar = '●';
            passwordPanel.Children.Add(passwordInput);
            root.Children.Add(passwordPanel);

            // SSL/TLS
            var sslPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
            var sslSwitch = new ToggleSwitch();
            // IsChecked is nullable, so the switch shows Off when SmtpUseSsl is null as well as
            // when it is false.
            sslSwitch.Bind(ToggleButton.IsCheckedProperty, BindTo("SmtpUseSsl"));
            sslSwitch.OnContent = "On";
            sslSwitch.OffContent = "Off";
            sslPanel.Children.Add(sslSwitch);
            sslPanel.Children.Add(new TextBlock
            {
                Text = "Use SSL/TLS",
                VerticalAlignment = VerticalAlignment.Center
            });
            root.Children.Add(sslPanel);

            // Sender
            var fromAddressPanel = new StackPanel { Spacing = 6 };
            fromAddressPanel.Children.Add(FieldLabel("From Address"));
            var fromAddressInput = FormInput("FromAddress");
            fromAddressInput.Watermark = "receipts@yourcompany.com";
            fromAddressPanel.Children.Add(fromAddressInput);
            root.Children.Add(fromAddressPanel);

            var fromNamePanel = new StackPanel { Spacing = 6 };
            fromNamePanel.Children.Add(FieldLabel("From Name"));
            var fromNameInput = FormInput("FromName");
            fromNameInput.Watermark = "AlleLix POS";
            fromNamePanel.Children.Add(fromNameInput);
            root.Children.Add(fromNamePanel);

            // Save
            var saveButton = new Button();
            saveButton.Classes.Add("primary");
            saveButton.Content = "Save";
            // When bound to a command, the button's enabled state follows that command's
            // CanExecute result.
            saveButton.Bind(Button.CommandProperty, BindTo("SaveCommand"));
            saveButton.Width = 120;
            saveButton.HorizontalAlignment = HorizontalAlignment.Left;
            root.Children.Add(saveButton);

            // Status message
            var status = new TextBlock();
            status.Bind(TextBlock.TextProperty, BindTo("StatusMessage"));
            status.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentBrush"));
            status.FontWeight = FontWeight.Bold;
            // A second binding on the same path drives visibility. The converter turns null or ""
            // into false, so the status line is hidden and takes no layout space until a message
            // exists.
            var statusVisible = BindTo("StatusMessage");
            statusVisible.Converter = StringConverters.IsNotNullOrEmpty;
            status.Bind(Visual.IsVisibleProperty, statusVisible);
            root.Children.Add(status);

            // The root panel is returned as object so the constructor can assign it straight to
            // Content.
            return root;
        }
    }
}
