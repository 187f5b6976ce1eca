/*
 * Builds the locale and country settings page in code and returns it as the view's content. Every
 * input, the country combo box, the save button and the two message lines use bindings by property
 * path, so they resolve against whatever DataContext the view gets at runtime. Helper methods make
 * labelled text inputs, place them in grid columns, and make message lines that hide when their
 * bound text is empty. Fonts and colours come from dynamic resource keys, so they follow the
 * theme's resources.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

namespace JalteTia.Views.Pages;

public partial class LocaleSettingsView : UserControl
{
    /// <summary>
    /// BuildContent never reads its provider parameter, so a null is passed and the null-forgiving
    /// operator only silences the nullable warning.
    /// </summary>
    public LocaleSettingsView() => Content = SettingsPageBuilder.BuildContent(null!);

    private partial class SettingsPageBuilder
    {
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            var root = new StackPanel { Spacing = 20 };

            var title = new TextBlock
            {
                Text = "Locale & Country",
                FontSize = 22,
                FontWeight = FontWeight.Bold
            };
            // The indexer with the binding operator attaches a resource lookup by key rather than
            // a fixed font.
            title[!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("FontDisplay");
            root.Children.Add(title);

            var subtitle = new TextBlock { Text = "Configure country profile and currency formatting." };
            subtitle[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
            root.Children.Add(subtitle);

            var countryPanel = new StackPanel { Spacing = 6 };
            countryPanel.Children.Add(CreateLocaleFieldLabel("Country"));
            var countryBox = new ComboBox
            {
                Width = 200,
                Height = 48,
                FontSize = 15,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // The items and the selected item come from two separate paths, so a country shows as
            // selected only when CountryCode holds a value equal to one of the items in Countries.
            countryBox[!ItemsControl.ItemsSourceProperty] = new Binding("Countries");
            countryBox[!SelectingItemsControl.SelectedItemProperty] = new Binding("CountryCode");
            countryPanel.Children.Add(countryBox);
            root.Children.Add(countryPanel);

            // Inputs sit in columns 0, 2 and 4. Columns 1 and 3 are fixed 16-pixel gaps.
            var currencyGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("200,16,120,16,200"),
                RowDefinitions = new RowDefinitions("Auto")
            };
            currencyGrid.Children.Add(CreateLocaleField("Currency Code", CreateLocaleFormInput("CurrencyCode"), 0));
            currencyGrid.Children.Add(CreateLocaleField("Symbol", CreateLocaleFormInput("CurrencySymbol"), 2));
            // This input binds to DecimalPlaces as text, so any conversion between the typed
            // string and that property is left to the binding.
            currencyGrid.Children.Add(CreateLocaleField("Decimal Places", CreateLocaleFormInput("DecimalPlaces"), 4));
            root.Children.Add(currencyGrid);

            // Two star columns split the width equally around a 16-pixel gap. With no row
            // definitions, the grid has a single row.
            var labelsGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,16,*")
            };
            labelsGrid.Children.Add(CreateLocaleField("Tax ID Label", CreateLocaleFormInput("LocaleTaxIdLabel"), 0));
            labelsGrid.Children.Add(CreateLocaleField("Business ID Label", CreateLocaleFormInput("LocaleBusinessIdLabel"), 2));
            root.Children.Add(labelsGrid);

            var dateFormatInput = CreateLocaleFormInput("LocaleDateFormat");
            // The fixed width and left alignment keep this input from stretching across the page,
            // unlike the denominations input below.
            dateFormatInput.Width = 200;
            dateFormatInput.HorizontalAlignment = HorizontalAlignment.Left;
            var dateFormatPanel = new StackPanel { Spacing = 6 };
            dateFormatPanel.Children.Add(CreateLocaleFieldLabel("Date Format"));
            dateFormatPanel.Children.Add(dateFormatInput);
            root.Children.Add(dateFormatPanel);

            var denominationsPanel = new StackPanel { Spacing = 6 };
            denominationsPanel.Children.Add(CreateLocaleFieldLabel("Cash Denominations (comma-separated)"));
            denominationsPanel.Children.Add(CreateLocaleFormInput("LocaleCashDenominations"));
            root.Children.Add(denominationsPanel);

            var saveButton = new Button
            {
                Content = "Save",
                Width = 120,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            saveButton.Classes.Add("primary");
            // The button follows the bound command, including its CanExecute state.
            saveButton[!Button.CommandProperty] = new Binding("LocaleSaveCommand");
            root.Children.Add(saveButton);

            // The status line is added before the error line, so both sit at the bottom of the
            // page.
            root.Children.Add(CreateLocaleMessage("LocaleStatusMessage", "AccentBrush"));
            root.Children.Add(CreateLocaleMessage("LocaleErrorMessage", "DangerBrush"));

            return root;
        }

        private static TextBlock CreateLocaleFieldLabel(string text)
        {
            var label = new TextBlock
            {
                Text = text,
                FontSize = 14,
                FontWeight = FontWeight.Bold
            };
            label[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
            return label;
        }

        /// <summary>
        /// The path becomes the text binding for the input, and the form-input class picks up its
        /// style.
        /// </summary>
        private static TextBox CreateLocaleFormInput(string path)
        {
            var input = new TextBox();
            input.Classes.Add("form-input");
            input[!TextBox.TextProperty] = new Binding(path);
            return input;
        }

        private static StackPanel CreateLocaleField(string labelText, TextBox input, int column)
        {
            var panel = new StackPanel { Spacing = 6 };
            // The column index is an attached property, so it only takes effect once the caller
            // adds the panel to a Grid. Callers pass even indices to skip the gap columns.
            Grid.SetColumn(panel, column);
            panel.Children.Add(CreateLocaleFieldLabel(labelText));
            panel.Children.Add(input);
            return panel;
        }

        private static TextBlock CreateLocaleMessage(string path, string brushKey)
        {
            var message = new TextBlock();
            message[!TextBlock.TextProperty] = new Binding(path);
            message[!TextBlock.ForegroundProperty] = new DynamicResourceExtension(brushKey);
            message.FontWeight = FontWeight.Bold;
            // Visibility binds to the same path as the text. A null or empty message hides the
            // line, and any other text shows it.
            message[!Visual.IsVisibleProperty] = new Binding(path) { Converter = StringConverters.IsNotNullOrEmpty };
            return message;
        }
    }
}
