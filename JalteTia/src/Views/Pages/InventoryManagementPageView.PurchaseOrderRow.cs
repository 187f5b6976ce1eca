/*
 * Builds, entirely in code, the visual for one purchase-order row: a fixed-height strip holding a
 * seven-column grid of text cells and a View button. Each cell reads a named property from the
 * row's data context through a binding path, so the same tree works for any item that exposes
 * those properties. The button looks outward to the nearest ItemsControl to find its command, but
 * passes the row's own item as the parameter. That link lets each row hand its item back to the
 * page-level view model.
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

namespace JalteTia.Views.Pages;

public partial class InventoryManagementPageView : UserControl
{
    private partial class InventoryPageBuilder
    {
        /// <summary>
        /// Returns a new control tree on each call, so every row gets its own instances; the result
        /// is typed as object and is the outer Border. Bindings are created by path and resolve
        /// only once the returned control receives a data context, so this method never touches row
        /// data directly.
        /// </summary>
        public static object BuildPurchaseOrderRow(IServiceProvider serviceProvider)
        {
            // Only the bottom edge gets a 1-pixel line, which draws separators between stacked
            // rows. The grid mixes five fixed columns (80, 100, 120, 60 and 90 pixels, 450 in
            // total) with two star columns that share the remaining width equally. For a row 850
            // pixels wide, the supplier and notes columns each get 200 pixels. Those two shrinking
            // columns are the ones with character-ellipsis trimming, so long text is cut off
            // rather than spilling into the next cell.
            return new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0x08000000),
                BorderThickness = new global::Avalonia.Thickness(0, 0, 0, 1),
                Height = 56,
                Child = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions
                            {
                                new ColumnDefinition(80, GridUnitType.Pixel),
                                new ColumnDefinition(1, GridUnitType.Star),
                                new ColumnDefinition(100, GridUnitType.Pixel),
                                new ColumnDefinition(1, GridUnitType.Star),
                                new ColumnDefinition(120, GridUnitType.Pixel),
                                new ColumnDefinition(60, GridUnitType.Pixel),
                                new ColumnDefinition(90, GridUnitType.Pixel),
                            },
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                            {
                                new TextBlock
                                    {
                                        // Each child picks its cell through the Grid.Column
                                        // attached property, so the column index, not the order in
                                        // Children, decides placement. The ! indexer form attaches
                                        // a binding instead of a fixed value. CreatedAt is shown
                                        // as month/day/year with two-digit month and day. The
                                        // Notes brush comes from a dynamic resource lookup, so it
                                        // follows later changes to TextSecondaryBrush. The View
                                        // button's command path starts at the ancestor
                                        // ItemsControl's DataContext, because the row's own
                                        // context is the item. The empty compiled binding on
                                        // CommandParameter yields the row's DataContext itself,
                                        // which hands that item to ViewPODetailCommand.
                                        [Grid.ColumnProperty] = 0,
                                        [!TextBlock.TextProperty] = new Binding("DisplayId"),
                                        FontWeight = FontWeight.Bold,
                                        FontSize = 15,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Margin = new global::Avalonia.Thickness(20, 0, 20, 0),
                                    },
                                new TextBlock
                                    {
                                        [Grid.ColumnProperty] = 1,
                                        [!TextBlock.TextProperty] = new Binding("SupplierName"),
                                        FontWeight = FontWeight.Bold,
                                        FontSize = 15,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        TextTrimming = TextTrimming.CharacterEllipsis,
                                    },
                                new TextBlock
                                    {
                                        [Grid.ColumnProperty] = 2,
                                        [!TextBlock.TextProperty] = new Binding("StatusText"),
                                        FontWeight = FontWeight.Bold,
                                        FontSize = 15,
                                        VerticalAlignment = VerticalAlignment.Center,
                                    },
                                new TextBlock
                                    {
                                        [Grid.ColumnProperty] = 3,
                                        [!TextBlock.TextProperty] = new Binding("Notes"),
                                        FontSize = 14,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        TextTrimming = TextTrimming.CharacterEllipsis,
                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                            "TextSecondaryBrush"),
                                    },
                                new TextBlock
                                    {
                                        [Grid.ColumnProperty] = 4,
                                        [!TextBlock.TextProperty] = new Binding("CreatedAt")
                                        {
                                            StringFormat = "{0:MM/dd/yyyy}",
                                        },
                                        FontWeight = FontWeight.Bold,
                                        FontSize = 15,
                                        VerticalAlignment = VerticalAlignment.Center,
                                    },
                                new TextBlock
                                    {
                                        [Grid.ColumnProperty] = 5,
                                        [!TextBlock.TextProperty] = new Binding("LineCount"),
                                        FontWeight = FontWeight.Bold,
                                        FontSize = 15,
                                        VerticalAlignment = VerticalAlignment.Center,
                                    },
                                new Button
                                    {
                                        [Grid.ColumnProperty] = 6,
                                        Content = "View",
                                        Classes =
                                            {
                                                "outline",
                                            },
                                        FontSize = 14,
                                        FontWeight = FontWeight.Bold,
                                        Height = 38,
                                        Padding = new global::Avalonia.Thickness(14, 6, 14, 6),
                                        VerticalAlignment = VerticalAlignment.Center,
                                        [!Button.CommandProperty] = new Binding("DataContext.ViewPODetailCommand")
                                        {
                                            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                                            {
                                                AncestorType = typeof(ItemsControl),
                                            },
                                        },
                                        [!Button.CommandParameterProperty] = new CompiledBindingExtension(),
                                    },
                            },
                    },
            };
        }
    }
}
