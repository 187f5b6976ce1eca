/*
 * Builds, in code, the visual trees for two item templates on the point-of-sale product grid page:
 * a fixed-size product card button and a promotion row with a dismiss button. Each control binds
 * to the current item as its data context. The clickable parts reach up to the nearest
 * ItemsControl ancestor to find their command on that control's DataContext, and they pass the
 * item itself as the command parameter. Theme colours and fonts come from dynamic resources, so
 * they follow resource changes at run time.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using JalteTia.Converters;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

public partial class PosProductGridPageView : UserControl
{
    private partial class PageViewBuilders
    {
        /// <summary>
        /// Each call returns a new Button tree for one product item. The card's own DataContext is
        /// the product, so SelectProductCommand is looked up on the DataContext of the enclosing
        /// ItemsControl. The empty compiled binding passes the product object as the parameter, so
        /// the command knows which card was pressed. A 148 by 148 size plus a 6 margin on every
        /// side takes a 160 by 160 slot in the grid.
        /// </summary>
        public static object BuildProductCardButton(IServiceProvider serviceProvider)
        {
            // The background uses a dynamic resource rather than a fixed brush so a theme swap
            // restyles cards that already exist. The border colour is fixed and does not follow
            // the theme. With padding 12, the content area is 124 by 124 for the name, price and
            // tax badge.
            return new Button
            {
                Width = 148,
                Height = 148,
                Margin = new Thickness(6),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12),
                [!Button.BackgroundProperty] = new DynamicResourceExtension("BgSurfaceBrush"),
                BorderBrush = new ImmutableSolidColorBrush(0x10000000),
                BorderThickness = new Thickness(1),
                [!Button.CommandProperty] = new Binding("DataContext.SelectProductCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(ItemsControl),
                    },
                }, // {Binding DataContext.SelectProductCommand, RelativeSource={RelativeSource AncestorType=ItemsControl}}
                [!Button.CommandParameterProperty] = new CompiledBindingExtension(), // {Binding}
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Content = new StackPanel
                {
                    Spacing = 6,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Children =
                    {
                        new TextBlock
                        {
                            // The name wraps but stops at two lines with an ellipsis, so long
                            // product names cannot push the price and tax badge out of the fixed
                            // card height.
                            FontSize = 13,
                            FontWeight = FontWeight.Bold,
                            TextWrapping = TextWrapping.Wrap,
                            TextAlignment = TextAlignment.Center,
                            MaxLines = 2,
                            TextTrimming = TextTrimming.CharacterEllipsis,
                            [!TextBlock.TextProperty] = new Binding("ProductName"), // {Binding ProductName}
                        },
                        new TextBlock
                        {
                            FontSize = 16,
                            FontWeight = FontWeight.Bold,
                            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("AccentBrush"),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            [!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("FontDisplay"),
                            [!TextBlock.TextProperty] = new Binding("ProductUnitPrice")
                            {
                                Converter = MoneyConverter.Instance,
                            }, // {Binding ProductUnitPrice, Converter={x:Static converters:MoneyConverter.Instance}}
                        },
                        new Border
                        {
                            [!Border.BackgroundProperty] = new DynamicResourceExtension("BgSurfaceAltBrush"),
                            CornerRadius = new CornerRadius(4),
                            Padding = new Thickness(6, 2),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Child = new TextBlock
                            {
                                FontSize = 10,
                                FontWeight = FontWeight.Bold,
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextTertiaryBrush"),
                                [!TextBlock.TextProperty] = new Binding("ProductTaxLabel"), // {Binding ProductTaxLabel}
                            },
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Each call returns a new three-column grid for one applied promotion. With "*,Auto,Auto",
        /// the discount amount and the dismiss button are sized to their content first, and the
        /// name column gets whatever width is left. This keeps the button at the right edge
        /// whatever the text length. As on the product card, the dismiss command comes from the
        /// ItemsControl ancestor's DataContext, and the row's promotion item is its parameter.
        /// </summary>
        public static object BuildPromotionRow(IServiceProvider serviceProvider)
        {
            // The 2-unit top and bottom margin sets the gap between stacked promotion rows. No
            // horizontal margin is added here.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                Margin = new Thickness(0, 2, 0, 2),
            };

            // Item text — takes the remaining space, trims if too long
            grid.Children.Add(new TextBlock
            {
                [Grid.ColumnProperty] = 0,
                FontWeight = FontWeight.Bold,
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Inlines =
                {
                    new Run
                    {
                        // The name is set through a Run inline rather than the Text property. The
                        // CharacterEllipsis trimming set on the enclosing TextBlock still cuts it
                        // when column 0 is narrower than the text.
                        [!Run.TextProperty] = new Binding("PromotionName"), // {Binding PromotionName}
                    },
                },
            });

            // Discount amount
            grid.Children.Add(new TextBlock
            {
                [Grid.ColumnProperty] = 1,
                FontWeight = FontWeight.Bold,
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(0xFF16A34A),
                Margin = new Thickness(6, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center,
                [!TextBlock.TextProperty] = new Binding("AppliedDiscountAmount") // {Binding AppliedDiscountAmount, Converter={x:Static converters:MoneyConverter.Instance}, ConverterParameter=-{0}}
                {
                    Converter = MoneyConverter.Instance,
                    ConverterParameter = "-{0}",
                },
            });

            // Dismiss button — always at the right, regardless of text length
            grid.Children.Add(new Button
            {
                [Grid.ColumnProperty] = 2,
                Content = "✕",
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                Width = 28,
                Height = 28,
                Padding = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                [!Button.CommandProperty] = new Binding("DataContext.DismissPromotionCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(ItemsControl),
                    },
                }, // {Binding DataContext.DismissPromotionCommand, RelativeSource={RelativeSource AncestorType=ItemsControl}}
                [!Button.CommandParameterProperty] = new CompiledBindingExtension(), // {Binding}
            });

            // The grid is returned as object because callers take the root of the built tree
            // untyped. Each call creates new child controls, so rows do not share any controls.
            return grid;
        }
    }
}
