/*
 * Builds the branding settings page in code: a title, a subtitle, three labelled text fields, a
 * save button and a status line, stacked vertically. Data values bind by property name to whatever
 * DataContext the control receives, while fonts and colours come from dynamic resources, so they
 * follow resource changes. BuildContent never reads its serviceProvider argument, so the
 * constructor passing null does not matter.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace JalteTia.Views.Pages;

public partial class BrandingSettingsView : UserControl
{
    /// <summary>
    /// The page content is built once, when the control is constructed.
    /// </summary>
    public BrandingSettingsView() => Content = SettingsPageBuilder.BuildContent(null!);

    private class SettingsPageBuilder
    {
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            var root = new StackPanel { Spacing = 20 };

            var title = new TextBlock { Text = "Branding" };
            title.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("FontDisplay"));
            title.FontSize = 22;
            title.FontWeight = FontWeight.Bold;
            root.Children.Add(title);

            var subtitle = new TextBlock { Text = "Company information for receipts and invoices." };
            subtitle.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            root.Children.Add(subtitle);

            root.Children.Add(CreateField("Company Name", "CompanyName", out _));
            root.Children.Add(CreateField("Company Address", "CompanyAddress", out _));

            // The out parameter hands back the inner TextBox, so the width and alignment can be
            // set on the TIN input alone and not on its wrapper panel.
            var tinField = CreateField("Company TIN", "CompanyTin", out var tinBox);
            tinBox.Width = 300;
            tinBox.HorizontalAlignment = HorizontalAlignment.Left;
            root.Children.Add(tinField);

            var saveButton = new Button { Content = "Save" };
            saveButton.Classes.Add("primary");
            // SaveCommand is looked up on the DataContext by name, and the button has no command
            // until a DataContext with that property is set.
            saveButton.Bind(Button.CommandProperty, BindTo("SaveCommand"));
            saveButton.Width = 120;
            saveButton.HorizontalAlignment = HorizontalAlignment.Left;
            root.Children.Add(saveButton);

            var status = new TextBlock();
            status.Bind(TextBlock.TextProperty, BindTo("StatusMessage"));
            status.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentBrush"));
            status.FontWeight = FontWeight.Bold;
            // This second binding to StatusMessage is needed because its converter turns the
            // string into a bool for visibility. For example, null or an empty string hides the
            // line, while "Saved" shows it.
            var statusVisibility = BindTo("StatusMessage");
            statusVisibility.Converter = StringConverters.IsNotNullOrEmpty;
            status.Bind(IsVisibleProperty, statusVisibility);
            root.Children.Add(status);

            return root;
        }

        /// <summary>
        /// Returns the caption and input stacked together, and gives the input back through out so
        /// the caller can adjust it.
        /// </summary>
        private static StackPanel CreateField(string label, string property, out TextBox input)
        {
            var field = new StackPanel { Spacing = 6 };

            var caption = new TextBlock
            {
                Text = label,
                FontSize = 14,
                FontWeight = FontWeight.Bold
            };
            caption.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            field.Children.Add(caption);

            input = new TextBox();
            input.Classes.Add("form-input");
            // TextBox.Text binds two-way by default, so user edits are written back to the named
            // DataContext property.
            input.Bind(TextBox.TextProperty, BindTo(property));
            field.Children.Add(input);

            return field;
        }

        /// <summary>
        /// Builds a one-step path with no explicit source, so it resolves against the control's
        /// DataContext and follows PropertyChanged notifications.
        /// </summary>
        private static Binding BindTo(string property) => new(property);
    }
}
