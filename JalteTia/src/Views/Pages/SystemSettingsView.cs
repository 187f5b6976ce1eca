/*
 * Builds the System settings page in code: a title, a subtitle, four switch rows, a Save button
 * and a status line, stacked top to bottom. Every switch, visibility flag, command and message is
 * bound by property name to the inherited DataContext, so the page keeps no settings state of its
 * own. Theme colours and fonts come from dynamic resource lookups and follow resource changes. The
 * hotel row nests extra controls whose visibility depends on further flags from the same context.
 */
namespace JalteTia.Views.Pages
{
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;

    public partial class SystemSettingsView : UserControl
    {
        /// <summary>
        /// The whole control tree is built once, before any DataContext arrives. The name-based
        /// bindings stay unresolved until a context is inherited, then pick up its values.
        /// </summary>
        public SystemSettingsView() => Content = SettingsPageBuilder.BuildPageContent(null!);

        private partial class SettingsPageBuilder
        {
            /// <summary>
            /// Returns object because it is assigned straight to ContentControl.Content. Each call
            /// builds a fresh tree. The root's Spacing of 20 puts equal gaps between the heading,
            /// each setting row, the Save button and the status line.
            /// </summary>
            public static object BuildPageContent(IServiceProvider serviceProvider)
            {
                var root = new StackPanel { Spacing = 20 };

                var title = new TextBlock
                {
                    Text = "System",
                    FontSize = 22,
                    FontWeight = FontWeight.Bold
                };
                // A dynamic resource binding looks up the FontDisplay key from this control's
                // resource scope. The title font then changes whenever that resource is replaced,
                // unlike a value read once.
                title.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("FontDisplay"));
                root.Children.Add(title);

                var subtitle = new TextBlock { Text = "System-wide settings." };
                subtitle.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
                root.Children.Add(subtitle);

                // Training mode
                var trainingRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
                var trainingSwitch = new ToggleSwitch { OnContent = "On", OffContent = "Off" };
                // ToggleButton.IsChecked binds two-way by default in Avalonia. Flipping the switch
                // writes the new value back to TrainingMode on the data context, and changes to
                // that property move the switch.
                trainingSwitch.Bind(ToggleButton.IsCheckedProperty, new Binding("TrainingMode"));
                trainingRow.Children.Add(trainingSwitch);
                // Centred vertically so the two-line label block lines up with the shorter switch
                // beside it in the horizontal row.
                var trainingText = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                trainingText.Children.Add(new TextBlock { Text = "Training Mode" });
                var trainingDescription = new TextBlock
                {
                    Text = "Invoices marked as Training — no real fiscal impact",
                    FontSize = 13
                };
                trainingDescription.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
                trainingText.Children.Add(trainingDescription);
                trainingRow.Children.Add(trainingText);
                root.Children.Add(trainingRow);

                // Inventory
                var inventoryRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
                var inventorySwitch = new ToggleSwitch { OnContent = "On", OffContent = "Off" };
                // Same two-way pattern as the training switch, targeting InventoryEnabled.
                inventorySwitch.Bind(ToggleButton.IsCheckedProperty, new Binding("InventoryEnabled"));
                inventoryRow.Children.Add(inventorySwitch);
                var inventoryText = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                inventoryText.Children.Add(new TextBlock { Text = "Inventory Management" });
                var inventoryDescription = new TextBlock
                {
                    Text = "Enable stock tracking, purchase orders, and low stock alerts",
                    FontSize = 13
                };
                inventoryDescription.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
                inventoryText.Children.Add(inventoryDescription);
                // Uses a literal ARGB brush instead of a resource key, so this notice keeps the
                // same colour under any theme. The 2-unit top margin separates it from the
                // description above.
                inventoryText.Children.Add(new TextBlock
                {
                    Text = "Requires logout to take effect",
                    FontSize = 12,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(0xFFD97706),
                    Margin = new Thickness(0, 2, 0, 0)
                });
                inventoryRow.Children.Add(inventoryText);
                root.Children.Add(inventoryRow);

                // Restaurant mode
                var restaurantRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
                var restaurantSwitch = new ToggleSwitch { OnContent = "On", OffContent = "Off" };
                // Two-way binding to RestaurantModeEnabled. The row below repeats the label,
                // description and logout notice layout of the inventory row.
                restaurantSwitch.Bind(ToggleButton.IsCheckedProperty, new Binding("RestaurantModeEnabled"));
                restaurantRow.Children.Add(restaurantSwitch);
                var restaurantText = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                restaurantText.Children.Add(new TextBlock { Text = "Restaurant Mode" });
                var restaurantDescription = new TextBlock
                {
                    Text = "Enable table management, kitchen printing, and dine-in ordering",
                    FontSize = 13
                };
                restaurantDescription.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
                restaurantText.Children.Add(restaurantDescription);
                restaurantText.Children.Add(new TextBlock
                {
                    Text = "Requires logout to take effect",
                    FontSize = 12,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(0xFFD97706),
                    Margin = new Thickness(0, 2, 0, 0)
                });
                restaurantRow.Children.Add(restaurantText);
                root.Children.Add(restaurantRow);

                // Hotel mode
                var hotelRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
                // Binding IsVisible on the row hides everything it holds when ShowHotelModeOption
                // is false: the switch, the description, the override line and the rate checkbox.
                hotelRow.Bind(Visual.IsVisibleProperty, new Binding("ShowHotelModeOption"));
                var hotelSwitch = new ToggleSwitch { OnContent = "On", OffContent = "Off" };
                hotelSwitch.Bind(ToggleButton.IsCheckedProperty, new Binding("HotelModeEnabled"));
                hotelRow.Children.Add(hotelSwitch);
                var hotelText = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                hotelText.Children.Add(new TextBlock { Text = "Hotel Mode" });
                // A horizontal StackPanel measures its children with unlimited width. Without
                // MaxWidth, TextWrapping.Wrap would never break this long description, and it
                // would stretch the row to its full length instead.
                var hotelDescription = new TextBlock
                {
                    Text = "Enable property layout, rooms, and housekeeping. Default catalogs seed the first time you turn this on.",
                    FontSize = 13,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 540
                };
                hotelDescription.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
                hotelText.Children.Add(hotelDescription);
                hotelText.Children.Add(new TextBlock
                {
                    Text = "Requires logout to take effect",
                    FontSize = 12,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(0xFFD97706),
                    Margin = new Thickness(0, 2, 0, 0)
                });

                // Holds the override notice and its reset button side by side. It is added inside
                // hotelText, so it sits under the hotel description and is hidden with the hotel
                // row.
                var overrideRow = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Margin = new Thickness(0, 4, 0, 0)
                };
                // The notice and reset button show only while IsHotelModeOverridingPropertyKind is
                // true. For example, when the local switch matches the property kind, the whole
                // line collapses.
                overrideRow.Bind(Visual.IsVisibleProperty, new Binding("IsHotelModeOverridingPropertyKind"));
                overrideRow.Children.Add(new TextBlock
                {
                    Text = "(local override — differs from back-office property kind)",
                    FontSize = 12,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(0xFF6366F1),
                    VerticalAlignment = VerticalAlignment.Center
                });
                var resetButton = new Button
                {
                    Content = "Reset to property kind",
                    FontSize = 12,
                    Padding = new Thickness(8, 3, 8, 3),
                    CornerRadius = new CornerRadius(6)
                };
                // Adds the outline style class, so any style that targets that class applies to
                // this button.
                resetButton.Classes.Add("outline");
                // Binding Command also ties the button's enabled state to the command's
                // CanExecute, as Avalonia buttons do for bound commands.
                resetButton.Bind(Button.CommandProperty, new Binding("ResetHotelModeToPropertyKindCommand"));
                overrideRow.Children.Add(resetButton);
                hotelText.Children.Add(overrideRow);

                // Lets the checkout dialog offer a manager-approved rate override.
                var rateOverridesBox = new CheckBox { Content = "Rate overrides at checkout", Margin = new Thickness(0, 4, 0, 0) };
                // Two-way binding to HotelRateOverridesEnabled. The checkbox is nested in
                // hotelText, so it disappears whenever the hotel row is hidden.
                rateOverridesBox.Bind(ToggleButton.IsCheckedProperty, new Binding("HotelRateOverridesEnabled"));
                hotelText.Children.Add(rateOverridesBox);

                // hotelText is attached only after all its nested children are added. The row
                // therefore ends up holding the switch plus one text column with four stacked
                // parts.
                hotelRow.Children.Add(hotelText);
                root.Children.Add(hotelRow);

                // Save
                var saveButton = new Button();
                saveButton.Classes.Add("primary");
                saveButton.Content = "Save";
                // The Save command is resolved from the data context like the switches. This
                // button is the only control here that triggers an action for the switch values as
                // a group.
                saveButton.Bind(Button.CommandProperty, new Binding("SaveCommand"));
                saveButton.Width = 120;
                saveButton.HorizontalAlignment = HorizontalAlignment.Left;
                root.Children.Add(saveButton);

                // Status message
                var status = new TextBlock();
                status.Bind(TextBlock.TextProperty, new Binding("StatusMessage"));
                // The accent brush comes from resources, so the status text follows the theme,
                // unlike the fixed-colour notices above.
                status.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentBrush"));
                status.FontWeight = FontWeight.Bold;
                // The second binding on the same StatusMessage path converts text to visibility.
                // For example, null or "" gives false, so the empty line is hidden, while any
                // non-empty message shows it.
                status.Bind(Visual.IsVisibleProperty, new Binding("StatusMessage")
                {
                    Converter = StringConverters.IsNotNullOrEmpty
                });
                root.Children.Add(status);

                // The root panel is returned and becomes the constructor's Content. Nothing else
                // keeps a reference to the built controls.
                return root;
            }
        }
    }
}
