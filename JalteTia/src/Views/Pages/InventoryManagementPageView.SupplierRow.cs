/*
 * Builds in code the visual tree for one supplier row: a Border with a bottom rule, holding a
 * six-column grid of text fields, an active-state label and an Edit button. Every text and
 * visibility binding goes through RowBinding and resolves against the row's inherited DataContext,
 * which must therefore be a supplier item. The Edit button instead reaches up to the enclosing
 * ItemsControl for its command and passes the row item as the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

public partial class InventoryManagementPageView
{
    private partial class InventoryPageBuilder
    {
        /// <summary>
        /// Every call builds a new tree of controls; nothing is cached or shared between rows.
        /// </summary>
        public static object BuildSupplierRow(IServiceProvider serviceProvider)
        {
            // The 1-pixel bottom-only border draws a separator under each row, and the fixed
            // height keeps every row the same size.
            var root = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(134217728u),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Height = 56
            };

            // Only the first column is star-sized, so the name gets whatever width remains after
            // the fixed 140+130+180+90+120 = 660 pixels; a 900-pixel row leaves it 240.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(140, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(130, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(180, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(90, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(120, GridUnitType.Pixel))
                },
                VerticalAlignment = VerticalAlignment.Center
            };
            root.Child = grid;

            var nameText = new TextBlock();
            grid.Children.Add(nameText);
            Grid.SetColumn(nameText, 0);
            nameText.Bind(TextBlock.TextProperty, RowBinding("Name"));
            nameText.FontWeight = FontWeight.Bold;
            nameText.FontSize = 16;
            nameText.VerticalAlignment = VerticalAlignment.Center;
            nameText.Margin = new Thickness(20, 0, 20, 0);
            // Ellipsis trimming keeps a long name from running into the contact column.
            nameText.TextTrimming = TextTrimming.CharacterEllipsis;

            var contactText = new TextBlock();
            grid.Children.Add(contactText);
            Grid.SetColumn(contactText, 1);
            contactText.Bind(TextBlock.TextProperty, RowBinding("ContactName"));
            contactText.FontWeight = FontWeight.Bold;
            contactText.FontSize = 15;
            contactText.VerticalAlignment = VerticalAlignment.Center;
            contactText.TextTrimming = TextTrimming.CharacterEllipsis;

            var phoneText = new TextBlock();
            grid.Children.Add(phoneText);
            Grid.SetColumn(phoneText, 2);
            phoneText.Bind(TextBlock.TextProperty, RowBinding("Phone"));
            phoneText.FontWeight = FontWeight.Bold;
            phoneText.FontSize = 15;
            phoneText.VerticalAlignment = VerticalAlignment.Center;

            var emailText = new TextBlock();
            grid.Children.Add(emailText);
            Grid.SetColumn(emailText, 3);
            emailText.Bind(TextBlock.TextProperty, RowBinding("Email"));
            emailText.FontWeight = FontWeight.Bold;
            emailText.FontSize = 15;
            emailText.VerticalAlignment = VerticalAlignment.Center;
            emailText.TextTrimming = TextTrimming.CharacterEllipsis;

            // Active and Inactive share column 4; one is bound to IsActive and the other to its
            // negation, so for a boolean value only one of them shows.
            var activeText = new TextBlock();
            grid.Children.Add(activeText);
            Grid.SetColumn(activeText, 4);
            activeText.Text = "Active";
            activeText.FontWeight = FontWeight.Bold;
            activeText.FontSize = 15;
            activeText.Foreground = new ImmutableSolidColorBrush(4279673674u);
            activeText.VerticalAlignment = VerticalAlignment.Center;
            activeText.Bind(Visual.IsVisibleProperty, RowBinding("IsActive"));

            var inactiveText = new TextBlock();
            grid.Children.Add(inactiveText);
            Grid.SetColumn(inactiveText, 4);
            inactiveText.Text = "Inactive";
            inactiveText.FontWeight = FontWeight.Bold;
            inactiveText.FontSize = 15;
            inactiveText.Foreground = new ImmutableSolidColorBrush(4288455599u);
            inactiveText.VerticalAlignment = VerticalAlignment.Center;
            inactiveText.Bind(Visual.IsVisibleProperty, RowBinding("IsActive", negate: true));

            var editButton = new Button();
            grid.Children.Add(editButton);
            Grid.SetColumn(editButton, 5);
            editButton.Content = "Edit";
            editButton.Classes.Add("outline");
            editButton.FontSize = 14;
            editButton.FontWeight = FontWeight.Bold;
            editButton.Height = 38;
            editButton.Padding = new Thickness(14, 6, 14, 6);
            editButton.VerticalAlignment = VerticalAlignment.Center;

            // The row's DataContext is the supplier, not the page view model, so the command is
            // looked up on the DataContext of the nearest ancestor ItemsControl.
            editButton.Bind(Button.CommandProperty, new Binding("DataContext.EditSupplierCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            // A compiled binding with no path binds to the button's DataContext itself, handing
            // the clicked supplier item to the command.
            editButton.Bind(Button.CommandParameterProperty, new CompiledBindingExtension());

            return root;
        }

        /// <summary>
        /// With negate set, the path gets Avalonia's '!' boolean-negation prefix, so
        /// RowBinding("IsActive", negate: true) produces the path "!IsActive".
        /// </summary>
        private static Binding RowBinding(string path, bool negate = false)
        {
            return new Binding(negate ? "!" + path : path);
        }
    }
}
