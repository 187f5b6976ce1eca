/*
 * Builds the cashier settings page entirely in code, as one grid holding two layers: a cashier
 * list (header, optional sync banner, table and status line) and an add/edit form drawn over it.
 * Every changing value comes from bindings against the inherited data context, and the builder
 * keeps no fields of its own. The view model's IsFormVisible flag decides which layer shows, and
 * IsEditing decides which titles, labels and fields the form shows. Theme fonts and brushes are
 * attached by one shared dynamic-resource helper. Each cashier row comes from the list's item
 * template.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.ViewModels;

namespace JalteTia.Views.Pages;

public partial class CashierSettingsView : UserControl
{
    /// <summary>
    /// The visual tree is built once, at construction, and becomes the control's Content. No
    /// service provider is passed here, and the builder never uses that argument itself; it only
    /// forwards it to the row template.
    /// </summary>
    public CashierSettingsView() => Content = SettingsPageBuilder.BuildContent(null!);

    private partial class SettingsPageBuilder
    {
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            // Both layers share the grid's single cell. The overlay is added after the list, so
            // when it shows it draws on top.
            var root = new Grid();

            // Cashier list
            var listPanel = new StackPanel { Spacing = 20 };
            // The leading ! negates the bound flag. The list therefore hides exactly when the
            // overlay, bound to the same flag without negation, is visible.
            listPanel.Bind(Visual.IsVisibleProperty, new Binding("!IsFormVisible"));
            root.Children.Add(listPanel);

            // The star column gives the title all leftover width, and the auto column sizes to the
            // button, which pushes the button to the right edge.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(0, GridUnitType.Auto)
                }
            };
            listPanel.Children.Add(header);

            var title = new TextBlock { Text = "Cashiers", FontSize = 22, FontWeight = FontWeight.Bold };
            BindResource(title, TextBlock.FontFamilyProperty, "FontDisplay");
            header.Children.Add(title);

            var addButton = new Button { Content = "+ Add Cashier" };
            Grid.SetColumn(addButton, 1);
            addButton.Classes.Add("primary");
            addButton.Bind(Button.CommandProperty, new Binding("ShowAddFormCommand"));
            // The button is hidden, not just disabled, when CanWriteCashiers is false. When it is
            // visible, the command's CanExecute still governs whether it is enabled.
            addButton.Bind(Visual.IsVisibleProperty, new Binding("CanWriteCashiers"));
            header.Children.Add(addButton);

            var subtitle = new TextBlock { Text = "Manage cashier accounts, roles, and PINs." };
            BindResource(subtitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            listPanel.Children.Add(subtitle);

            var syncBanner = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16)
            };
            BindResource(syncBanner, Border.BackgroundProperty, "InfoBgBrush");
            // The banner shows only for a non-empty SyncBannerMessage. For example, null or ""
            // hides it, and any text shows it.
            syncBanner.Bind(Visual.IsVisibleProperty,
                new Binding("SyncBannerMessage") { Converter = StringConverters.IsNotNullOrEmpty });
            var syncText = new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.Bold };
            syncText.Bind(TextBlock.TextProperty, new Binding("SyncBannerMessage"));
            BindResource(syncText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            syncBanner.Child = syncText;
            listPanel.Children.Add(syncBanner);

            // In this colour literal the high byte is alpha, so 0x10 gives a faint, mostly
            // transparent black outline.
            var table = new Border
            {
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(0),
                BorderBrush = new ImmutableSolidColorBrush(0x10000000u),
                BorderThickness = new Thickness(1)
            };
            BindResource(table, Border.BackgroundProperty, "BgSurfaceBrush");
            listPanel.Children.Add(table);

            var tablePanel = new StackPanel();
            table.Child = tablePanel;

            // One star column for the name plus fixed 120, 100 and 80 pixel columns. The 20/14
            // margin insets the header text from the table border.
            var tableHeader = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(120, GridUnitType.Pixel),
                    new ColumnDefinition(100, GridUnitType.Pixel),
                    new ColumnDefinition(80, GridUnitType.Pixel)
                },
                Margin = new Thickness(20, 14, 20, 14)
            };
            tablePanel.Children.Add(tableHeader);

            tableHeader.Children.Add(CreateColumnHeader("Name", 0));
            tableHeader.Children.Add(CreateColumnHeader("Role", 1));
            tableHeader.Children.Add(CreateColumnHeader("Status", 2));

            // This empty text block still occupies column 3, so the actions column has a header
            // cell with no label.
            var actionsHeader = new TextBlock { Text = "" };
            Grid.SetColumn(actionsHeader, 3);
            tableHeader.Children.Add(actionsHeader);

            // A one-pixel-high Border with the same faint brush acts as the divider between the
            // header and the rows.
            tablePanel.Children.Add(new Border
            {
                Height = 1,
                Background = new ImmutableSolidColorBrush(0x10000000u)
            });

            // The template ignores both the item and the name-scope arguments and builds a fresh
            // row control for every item. The row's bindings then resolve against the item that
            // ItemsControl supplies as its data context.
            var cashierList = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)BuildCashierRow(serviceProvider))
            };
            cashierList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Cashiers"));
            tablePanel.Children.Add(cashierList);

            // The status line sits below the table in the accent brush and shows only when
            // StatusMessage is non-empty.
            var statusText = new TextBlock { FontWeight = FontWeight.Bold };
            statusText.Bind(TextBlock.TextProperty, new Binding("StatusMessage"));
            BindResource(statusText, TextBlock.ForegroundProperty, "AccentBrush");
            statusText.Bind(Visual.IsVisibleProperty,
                new Binding("StatusMessage") { Converter = StringConverters.IsNotNullOrEmpty });
            listPanel.Children.Add(statusText);

            // Add / edit form overlay
            var overlay = new Border
            {
                Background = new ImmutableSolidColorBrush(0xE0FFFFFFu),
                CornerRadius = new CornerRadius(12)
            };
            overlay.Bind(Visual.IsVisibleProperty, new Binding("IsFormVisible"));
            root.Children.Add(overlay);

            // The card is at most 440 wide, centred horizontally and pinned 20 pixels from the
            // top. The shadow string reads as offset 0,4, blur 24 and a translucent black colour.
            var formCard = new Border
            {
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(32),
                BoxShadow = BoxShadows.Parse("0 4 24 #20000000"),
                MaxWidth = 440,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 20, 0, 0)
            };
            BindResource(formCard, Border.BackgroundProperty, "BgSurfaceBrush");
            overlay.Child = formCard;

            var form = new StackPanel { Spacing = 20 };
            formCard.Child = form;

            // The add and edit titles are both in the form, and opposite IsEditing bindings keep
            // exactly one of them visible.
            var addTitle = new TextBlock { Text = "Add Cashier", FontSize = 20, FontWeight = FontWeight.Bold };
            BindResource(addTitle, TextBlock.FontFamilyProperty, "FontDisplay");
            addTitle.Bind(Visual.IsVisibleProperty, new Binding("!IsEditing"));
            form.Children.Add(addTitle);

            var editTitle = new TextBlock { Text = "Edit Cashier", FontSize = 20, FontWeight = FontWeight.Bold };
            BindResource(editTitle, TextBlock.FontFamilyProperty, "FontDisplay");
            editTitle.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
            form.Children.Add(editTitle);

            var namePanel = new StackPanel { Spacing = 6 };
            namePanel.Children.Add(CreateFieldLabel("Name"));
            var nameBox = new TextBox();
            nameBox.Classes.Add("form-input");
            nameBox.Bind(TextBox.TextProperty, new Binding("FormName"));
            namePanel.Children.Add(nameBox);
            form.Children.Add(namePanel);

            var pinPanel = new StackPanel { Spacing = 6 };
            var pinLabel = CreateFieldLabel("PIN");
            pinLabel.Bind(Visual.IsVisibleProperty, new Binding("!IsEditing"));
            pinPanel.Children.Add(pinLabel);
            // The two PIN labels toggle on IsEditing, while the same FormPin field serves both
            // modes. In edit mode a blank PIN is described as keeping the current one.
            var newPinLabel = CreateFieldLabel("New PIN (leave blank to keep current)");
            newPinLabel.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
            pinPanel.Children.Add(newPinLabel);
            // PasswordChar only masks what is displayed. The watermark hints at 4-8 digits, but
            // nothing in this view enforces that length.
            var pinBox = new TextBox { PasswordChar = '*', Watermark = "4-8 digits" };
            pinBox.Classes.Add("form-input");
            pinBox.Bind(TextBox.TextProperty, new Binding("FormPin"));
            pinPanel.Children.Add(pinBox);
            form.Children.Add(pinPanel);

            // The confirmation field has no visibility binding, so it shows in both add and edit
            // mode.
            var confirmPanel = new StackPanel { Spacing = 6 };
            confirmPanel.Children.Add(CreateFieldLabel("Confirm PIN"));
            var confirmBox = new TextBox { PasswordChar = '*' };
            confirmBox.Classes.Add("form-input");
            confirmBox.Bind(TextBox.TextProperty, new Binding("FormPinConfirm"));
            confirmPanel.Children.Add(confirmBox);
            form.Children.Add(confirmPanel);

            var rolePanel = new StackPanel { Spacing = 6 };
            rolePanel.Children.Add(CreateFieldLabel("Role"));
            var roleBox = new ComboBox
            {
                Width = 200,
                Height = 48,
                FontSize = 15,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            roleBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("AvailableRoles"));
            // The combo box shows a selection only when FormRole matches an entry of
            // AvailableRoles, and the user's choice is written back to FormRole.
            roleBox.Bind(ComboBox.SelectedItemProperty, new Binding("FormRole"));
            rolePanel.Children.Add(roleBox);
            form.Children.Add(rolePanel);

            var activePanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
            // The active toggle appears only while editing, so adding a cashier never sets
            // FormIsActive from this view.
            activePanel.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
            var activeSwitch = new ToggleSwitch { OnContent = "Active", OffContent = "Inactive" };
            activeSwitch.Bind(ToggleSwitch.IsCheckedProperty, new Binding("FormIsActive"));
            activePanel.Children.Add(activeSwitch);
            form.Children.Add(activePanel);

            var errorText = new TextBlock { FontWeight = FontWeight.Bold };
            errorText.Bind(TextBlock.TextProperty, new Binding("FormError"));
            BindResource(errorText, TextBlock.ForegroundProperty, "DangerBrush");
            errorText.Bind(Visual.IsVisibleProperty,
                new Binding("FormError") { Converter = StringConverters.IsNotNullOrEmpty });
            form.Children.Add(errorText);

            // Save and Cancel only invoke the bound commands. Closing the form depends on those
            // commands changing IsFormVisible.
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
            var saveButton = new Button { Content = "Save", Width = 120 };
            saveButton.Classes.Add("primary");
            saveButton.Bind(Button.CommandProperty, new Binding("SaveFormCommand"));
            buttons.Children.Add(saveButton);
            var cancelButton = new Button { Content = "Cancel", Width = 120 };
            cancelButton.Classes.Add("outline");
            cancelButton.Bind(Button.CommandProperty, new Binding("CancelFormCommand"));
            buttons.Children.Add(cancelButton);
            form.Children.Add(buttons);

            return root;
        }

        private static TextBlock CreateColumnHeader(string text, int column)
        {
            var header = new TextBlock { Text = text, FontWeight = FontWeight.Bold, FontSize = 13 };
            // Column 0 is already the grid default, so the setter is skipped there. For example,
            // ("Name", 0) stays in column 0 while ("Role", 1) moves to column 1.
            if (column > 0)
                Grid.SetColumn(header, column);
            BindResource(header, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            return header;
        }

        private static TextBlock CreateFieldLabel(string text)
        {
            var label = new TextBlock { Text = text, FontSize = 14, FontWeight = FontWeight.Bold };
            BindResource(label, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            return label;
        }

        private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
        {
            // A dynamic resource binding looks up the key through the element tree at runtime. The
            // property follows later resource changes, such as a theme switch, without rebuilding
            // the page.
            target.Bind(property, new DynamicResourceExtension(key));
        }
    }
}
