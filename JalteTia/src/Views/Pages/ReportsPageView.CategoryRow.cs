/*
 * Builds in code, rather than XAML, the template for one row of the category sales list: a
 * 48-pixel-high border with a one-pixel bottom line around a three-column grid. The first column
 * takes whatever width the 120 and 130 pixel columns leave, so only the category name grows or
 * shrinks with the list. Each cell gets its text through a binding on the row's data context, so
 * values appear only once a category item is that context.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace JalteTia.Views.Pages;

public partial class ReportsPageView : UserControl
{
    private partial class ReportsPageBuilder
    {
        /// <summary>
        /// Row for the category sales list: category name is stretched,
        /// quantity sold and revenue sit in fixed-width columns.
        /// </summary>
        public static object BuildCategoryRow(IServiceProvider serviceProvider) => new Border
        {
            BorderBrush = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0x08000000), // black 3% — row-grid tone
            BorderThickness = new Avalonia.Thickness(0, 0, 0, 1),
            Height = 48,
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(Avalonia.Controls.GridLength.Star),   // Category column gets all remaining space
                    new ColumnDefinition(new Avalonia.Controls.GridLength(120)), // Quantity column
                    new ColumnDefinition(new Avalonia.Controls.GridLength(130)), // Revenue column
                },
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                Children =
                {
                    new Avalonia.Controls.TextBlock
                    {
                        // The indexer with ColumnProperty sets the attached Grid.Column value, and
                        // the indexer with ! before TextProperty attaches a binding instead of
                        // fixed text. The name is trimmed with an ellipsis because its star column
                        // is the one that loses width when the row is narrow. Below, F2 always
                        // shows two decimals, so a quantity of 3 reads 3.00. N2 also adds group
                        // separators, so revenue 1234.5 reads 1,234.50 under en-US culture. The
                        // revenue brush and font come from dynamic resources, so they follow later
                        // resource changes.
                        [Avalonia.Controls.Grid.ColumnProperty] = 0,
                        [!Avalonia.Controls.TextBlock.TextProperty] = new Binding("CategoryName"),
                        FontWeight = Avalonia.Media.FontWeight.Bold,
                        FontSize = 15,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Margin = new Avalonia.Thickness(20, 0, 20, 0),
                        TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
                    },
                    new Avalonia.Controls.TextBlock
                    {
                        [Avalonia.Controls.Grid.ColumnProperty] = 1,
                        [!Avalonia.Controls.TextBlock.TextProperty] = new Binding("QuantitySold") { StringFormat = "{0:F2}" },
                        FontWeight = Avalonia.Media.FontWeight.Bold,
                        FontSize = 15,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                    },
                    new Avalonia.Controls.TextBlock
                    {
                        [Avalonia.Controls.Grid.ColumnProperty] = 2,
                        [!Avalonia.Controls.TextBlock.TextProperty] = new Binding("Revenue") { StringFormat = "{0:N2}" },
                        FontWeight = Avalonia.Media.FontWeight.Bold,
                        FontSize = 15,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        [!Avalonia.Controls.TextBlock.ForegroundProperty] = new DynamicResourceExtension("AccentBrush"),
                        [!Avalonia.Controls.TextBlock.FontFamilyProperty] = new DynamicResourceExtension("FontDisplay"),
                    },
                },
            },
        };
    }
}
