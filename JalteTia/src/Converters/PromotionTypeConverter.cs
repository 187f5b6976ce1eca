using System.Globalization;
using Avalonia.Data.Converters;
using JalteTia.Domain.Enums;

namespace JalteTia.Converters;

/// <summary>
/// PromotionType to the label shown in the promotions list.
/// </summary>
public sealed class PromotionTypeConverter : IValueConverter
{
    public static readonly PromotionTypeConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            PromotionType.ProductDiscount => "Product discount",
            PromotionType.CategoryDiscount => "Category discount",
            PromotionType.GlobalDiscount => "Cart discount",
            PromotionType.NxM => "Buy N get M",
            PromotionType.ItemExclusion => "Item exclusion",
            _ => value?.ToString() ?? string.Empty
        };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
