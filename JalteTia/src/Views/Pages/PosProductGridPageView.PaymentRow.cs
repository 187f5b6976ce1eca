/*
 * Builds in code the visual tree for one payment row of the point-of-sale page, plus the item view
 * used inside that row's payment-method dropdown. BuildPaymentRow returns a bordered stack whose
 * controls bind to the row's data context (Amount, IsRemovable, SelectedMethod).
 * BuildPaymentMethodItem serves as the dropdown's item template and binds to each
 * PaymentMethodOption's Icon and Label. The remove button takes its command from the enclosing
 * list's data context and passes the row itself as the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

public partial class PosProductGridPageView : UserControl
{
    private partial class PageViewBuilders
    {
        /// <summary>
        /// Holds two alternative layouts, switched by IsRemovable: a single large amount field when
        /// it is false, or an amount, method and remove grid when it is true. Both amount fields
        /// bind to the same Amount, so a typed value survives a change of IsRemovable.
        /// </summary>
        public static object BuildPaymentRow(IServiceProvider serviceProvider)
        {
            var rowBorder = new Border
            {
                Padding = new Thickness(0d, 6d, 0d, 6d),
                Margin = new Thickness(0d, 2d, 0d, 2d)
            };

            var rowStack = new StackPanel
            {
                Spacing = 6d
            };
            rowBorder.Child = rowStack;

            var fixedAmountInput = new NumericUpDown();
            rowStack.Children.Add(fixedAmountInput);
            fixedAmountInput.Bind(NumericUpDown.ValueProperty, new Binding("Amount"));
            fixedAmountInput.Watermark = "0.00";
            fixedAmountInput.FormatString = "0.00";
            // A minimum of 0 rejects negative amounts. With the spinner hidden and spinning
            // disabled, the value can only be typed.
            fixedAmountInput.Minimum = 0m;
            fixedAmountInput.ShowButtonSpinner = false;
            fixedAmountInput.AllowSpin = false;
            // The leading "!" negates the bound boolean, so this field shows exactly when the grid
            // below is hidden.
            fixedAmountInput.Bind(Visual.IsVisibleProperty, new Binding("!IsRemovable"));
            fixedAmountInput.FontSize = 20d;
            fixedAmountInput.FontWeight = FontWeight.Bold;
            fixedAmountInput.Height = 56d;
            fixedAmountInput.CornerRadius = new CornerRadius(8d);
            fixedAmountInput.Padding = new Thickness(12d, 8d, 12d, 8d);
            fixedAmountInput.HorizontalAlignment = HorizontalAlignment.Stretch;
            fixedAmountInput.HorizontalContentAlignment = HorizontalAlignment.Left;

            var removableRowGrid = new Grid();
            rowStack.Children.Add(removableRowGrid);
            var columns = new ColumnDefinitions();
            columns.Capacity = 3;
            // The amount column is a fixed 150 pixels, the method dropdown's star column takes the
            // remaining width, and the auto column sizes itself to the 48-pixel remove button.
            columns.Add(new ColumnDefinition(new GridLength(150d, GridUnitType.Pixel)));
            columns.Add(new ColumnDefinition(new GridLength(1d, GridUnitType.Star)));
            columns.Add(new ColumnDefinition(new GridLength(0d, GridUnitType.Auto)));
            removableRowGrid.ColumnDefinitions = columns;
            removableRowGrid.Bind(Visual.IsVisibleProperty, new Binding("IsRemovable"));

            var amountInput = new NumericUpDown();
            removableRowGrid.Children.Add(amountInput);
            Grid.SetColumn(amountInput, 0);
            amountInput.Bind(NumericUpDown.ValueProperty, new Binding("Amount"));
            amountInput.Watermark = "0.00";
            amountInput.FormatString = "0.00";
            amountInput.Minimum = 0m;
            amountInput.ShowButtonSpinner = false;
            amountInput.AllowSpin = false;
            amountInput.FontSize = 18d;
            amountInput.FontWeight = FontWeight.Bold;
            amountInput.Height = 48d;
            amountInput.CornerRadius = new CornerRadius(8d);
            amountInput.Padding = new Thickness(10d, 6d, 10d, 6d);
            amountInput.HorizontalContentAlignment = HorizontalAlignment.Left;

            var methodComboBox = new ComboBox();
            removableRowGrid.Children.Add(methodComboBox);
            Grid.SetColumn(methodComboBox, 1);
            methodComboBox.Margin = new Thickness(8d, 0d, 0d, 0d);
            methodComboBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            methodComboBox.Height = 48d;
            methodComboBox.CornerRadius = new CornerRadius(8d);
            methodComboBox.FontSize = 14d;
            methodComboBox.FontWeight = FontWeight.Bold;
            methodComboBox.VerticalContentAlignment = VerticalAlignment.Center;
            // Binding to a resource observable, rather than assigning the brush once, lets the
            // background follow later changes to that resource.
            methodComboBox.Bind(TemplatedControl.BackgroundProperty, methodComboBox.GetResourceObservable("BgSurfaceAltBrush"));
            // Every row uses this one shared list. SelectedMethod must hold an element that
            // compares equal to an entry in it, or no item appears selected.
            methodComboBox.ItemsSource = PaymentRowViewModel.Methods;
            methodComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedMethod") { Mode = BindingMode.TwoWay });
            // The template builds a new panel for each option. Its data context is that
            // PaymentMethodOption.
            methodComboBox.ItemTemplate = new FuncDataTemplate<PaymentMethodOption>((_, _) => (Control)BuildPaymentMethodItem(serviceProvider));

            var removeButton = new Button();
            removableRowGrid.Children.Add(removeButton);
            Grid.SetColumn(removeButton, 2);
            removeButton.Width = 48d;
            removeButton.Height = 48d;
            removeButton.CornerRadius = new CornerRadius(8d);
            removeButton.Padding = new Thickness(0d);
            removeButton.Margin = new Thickness(8d, 0d, 0d, 0d);
            removeButton.Bind(TemplatedControl.BackgroundProperty, removeButton.GetResourceObservable("DangerBgBrush"));
            removeButton.Bind(TemplatedControl.ForegroundProperty, removeButton.GetResourceObservable("DangerHoverBrush"));
            removeButton.Content = "✕";
            removeButton.FontSize = 13d;
            removeButton.Cursor = new Cursor(StandardCursorType.Hand);
            removeButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            removeButton.VerticalContentAlignment = VerticalAlignment.Center;
            // FindAncestor walks up from the button to the first ItemsControl, which is the list
            // hosting the rows, and reads the command from that list's DataContext. If the row is
            // not inside an ItemsControl, the button has no command.
            removeButton.Bind(Button.CommandProperty, new Binding("DataContext.RemovePaymentRowCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // An empty binding passes the button's own DataContext, the row item, so the command
            // knows which row to remove.
            removeButton.Bind(Button.CommandParameterProperty, new Binding());

            return rowBorder;
        }

        /// <summary>
        /// Lays out each option as its icon text next to its label, both vertically centred on one
        /// line.
        /// </summary>
        public static object BuildPaymentMethodItem(IServiceProvider serviceProvider)
        {
            var optionPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8d,
                VerticalAlignment = VerticalAlignment.Center
            };

            var iconText = new TextBlock();
            optionPanel.Children.Add(iconText);
            // The icon is shown as plain text, so it renders only if it is a character the current
            // font can draw.
            iconText.Bind(TextBlock.TextProperty, new Binding("Icon"));
            iconText.FontSize = 16d;
            iconText.VerticalAlignment = VerticalAlignment.Center;

            var labelText = new TextBlock();
            optionPanel.Children.Add(labelText);
            labelText.Bind(TextBlock.TextProperty, new Binding("Label"));
            labelText.VerticalAlignment = VerticalAlignment.Center;

            return optionPanel;
        }
    }
}
