/*
 * Builds in code the visual tree for one cart line: a bordered five-column, three-row grid with a
 * quantity stepper, name and unit price, an optional low-stock warning, totals, and discount and
 * remove buttons. Text fields bind to properties of the row's own data context. Every button binds
 * its Command by name to the data context of the nearest ItemsControl ancestor and passes the
 * row's data context as the parameter. The three private helpers hold that shared command wiring,
 * the stepper button style and the theme brush lookups.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using JalteTia.Converters;

namespace JalteTia.Views.Pages;

public partial class PosProductGridPageView : UserControl
{
    private partial class PageViewBuilders
    {
        /// <summary>
        /// Each call creates a new, unshared tree, so every cart row gets its own controls and
        /// bindings; the Border is returned typed as object.
        /// </summary>
        public static object BuildCartLineRow(IServiceProvider serviceProvider)
        {
            // Columns hold the stepper, the name and price (star width, so it absorbs leftover
            // space and trims long names), the totals, the discount button and the remove button;
            // rows hold the name, the unit price and the warning.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto"),
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
            };

            var root = new Border
            {
                Padding = new Thickness(16, 10, 16, 10),
                BorderBrush = new ImmutableSolidColorBrush(0x08000000),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = grid
            };

            // Quantity stepper: decrease, exact quantity, increase.
            var stepper = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 2,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0)
            };
            Grid.SetColumn(stepper, 0);
            // Spanning only rows 0 and 1 keeps row 2 free for the warning beneath.
            Grid.SetRowSpan(stepper, 2);
            grid.Children.Add(stepper);

            var decreaseButton = CreateStepperButton(40, "Decrease quantity", "DecrementCartItemCommand");
            decreaseButton.FontSize = 22;
            decreaseButton.FontWeight = FontWeight.Bold;
            decreaseButton.Content = "−";
            stepper.Children.Add(decreaseButton);

            // The middle button shows the current quantity as its content and opens the
            // exact-quantity dialog; it is 46 wide against 40 for the plus and minus buttons,
            // leaving room for longer numbers.
            var quantityButton = CreateStepperButton(46, "Set exact quantity", "ShowQuantityDialogCommand");
            var quantityText = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.Bold
            };
            // General format lets fractional quantities appear as they are instead of being
            // rounded to whole numbers.
            quantityText.Bind(TextBlock.TextProperty, new Binding("Quantity") { StringFormat = "{0:G}" });
            quantityButton.Content = quantityText;
            stepper.Children.Add(quantityButton);

            var increaseButton = CreateStepperButton(40, "Increase quantity", "IncrementCartItemCommand");
            increaseButton.FontSize = 22;
            increaseButton.FontWeight = FontWeight.Bold;
            increaseButton.Content = "+";
            stepper.Children.Add(increaseButton);

            // Product name and unit price.
            var nameText = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(nameText, 1);
            Grid.SetRow(nameText, 0);
            nameText.Bind(TextBlock.TextProperty, new Binding("ProductName"));
            grid.Children.Add(nameText);

            var unitPriceText = new TextBlock { FontSize = 12 };
            Grid.SetColumn(unitPriceText, 1);
            Grid.SetRow(unitPriceText, 1);
            // Unit price goes through MoneyConverter with a format parameter, while the line total
            // below uses the same converter without one.
            unitPriceText.Bind(TextBlock.TextProperty, new Binding("UnitPrice")
            {
                Converter = MoneyConverter.Instance,
                ConverterParameter = "{0} each"
            });
            // Bound through the resource observable rather than assigned once, so the brush
            // follows later changes to that resource.
            BindResource(unitPriceText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            grid.Children.Add(unitPriceText);

            // Low-stock warning, shown only when there is one.
            var warningText = new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.Bold,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 0)
            };
            Grid.SetColumn(warningText, 1);
            Grid.SetRow(warningText, 2);
            // Starting at column 1 and spanning 4 covers columns 1 through 4, so a wrapped warning
            // can run under the totals and both buttons but never under the stepper.
            Grid.SetColumnSpan(warningText, 4);
            warningText.Bind(TextBlock.TextProperty, new Binding("LowStockWarning"));
            BindResource(warningText, TextBlock.ForegroundProperty, "WarningTextBrush");
            // Hidden when the warning is null or empty; with its only occupant invisible, the
            // Auto-height third row takes no space.
            warningText.Bind(Visual.IsVisibleProperty, new Binding("LowStockWarning")
            {
                Converter = StringConverters.IsNotNullOrEmpty
            });
            grid.Children.Add(warningText);

            // Line total and discount.
            var totals = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 8, 0)
            };
            Grid.SetColumn(totals, 2);
            Grid.SetRowSpan(totals, 2);
            grid.Children.Add(totals);

            var lineTotalText = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            lineTotalText.Bind(TextBlock.TextProperty, new Binding("LineTotal") { Converter = MoneyConverter.Instance });
            totals.Children.Add(lineTotalText);

            var discountText = new TextBlock
            {
                FontSize = 11,
                Foreground = new ImmutableSolidColorBrush(0xFFDC2626),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            discountText.Bind(TextBlock.TextProperty, new Binding("DiscountText"));
            // Visibility comes from HasDiscount rather than from the text, so the two properties
            // must agree on the data context.
            discountText.Bind(Visual.IsVisibleProperty, new Binding("HasDiscount"));
            totals.Children.Add(discountText);

            // Line discount button.
            var discountButton = new Button
            {
                Width = 44,
                Height = 44,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                FontSize = 15,
                FontWeight = FontWeight.Bold,
                Content = "%",
                Cursor = new Cursor(StandardCursorType.Hand),
                Margin = new Thickness(4, 0, 4, 0)
            };
            Grid.SetColumn(discountButton, 3);
            Grid.SetRowSpan(discountButton, 2);
            BindResource(discountButton, TemplatedControl.BackgroundProperty, "WarningSurfaceBrush");
            BindResource(discountButton, TemplatedControl.ForegroundProperty, "WarningTextBrush");
            ToolTip.SetTip(discountButton, "Apply line discount");
            discountButton.Bind(Button.CommandProperty, AncestorCommand("RequestLineDiscountCommand"));
            // An empty-path binding yields the row's own data context, so the list-level command
            // receives the cart line it should act on.
            discountButton.Bind(Button.CommandParameterProperty, new Binding());
            grid.Children.Add(discountButton);

            // Remove line button.
            var removeButton = new Button
            {
                Width = 44,
                Height = 44,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(0),
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                FontSize = 16,
                Content = "✕",
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            Grid.SetColumn(removeButton, 4);
            Grid.SetRowSpan(removeButton, 2);
            BindResource(removeButton, TemplatedControl.ForegroundProperty, "DangerHoverBrush");
            ToolTip.SetTip(removeButton, "Remove item");
            // Resolved on the ItemsControl's data context, like the other buttons, because the
            // row's data context is the line item, not the object holding the commands.
            removeButton.Bind(Button.CommandProperty, AncestorCommand("RemoveCartItemCommand"));
            removeButton.Bind(Button.CommandParameterProperty, new Binding());
            grid.Children.Add(removeButton);

            // The Border is the root; the grid and all controls hang beneath it.
            return root;
        }

        /// <summary>
        /// Shared 44-high button with a caller-chosen width; it wires the tooltip, the ancestor
        /// command and the row-as-parameter binding, and callers then set content and font.
        /// </summary>
        private static Button CreateStepperButton(double width, string toolTip, string commandName)
        {
            var button = new Button
            {
                Width = width,
                Height = 44,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(0),
                Cursor = new Cursor(StandardCursorType.Hand),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            BindResource(button, TemplatedControl.BackgroundProperty, "BgSurfaceAltBrush");
            ToolTip.SetTip(button, toolTip);
            button.Bind(Button.CommandProperty, AncestorCommand(commandName));
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }

        /// <summary>
        /// The path starts at DataContext of the nearest ItemsControl above the row; without such
        /// an ancestor the binding finds no source and the button gets no command.
        /// </summary>
        private static Binding AncestorCommand(string commandName) => new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        };

        /// <summary>
        /// GetResourceObservable looks the key up from the control's position in the tree and
        /// pushes new values when the resource changes, so the bound property tracks it.
        /// </summary>
        private static void BindResource(Control control, AvaloniaProperty property, string resourceKey)
        {
            control.Bind(property, control.GetResourceObservable(resourceKey));
        }
    }
}
