using System.Globalization;
using Avalonia.Data.Converters;

namespace JalteTia.Converters;

/// <summary>
/// The parameter holds two texts split by '|': the first shows when the value is null, the second
/// otherwise ("Add Product|Edit Product").
/// </summary>
public sealed class NullToTextConverter : IValueConverter
{
    public static readonly NullToTextConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var parts = (parameter?.ToString() ?? string.Empty).Split('|', 2);
        return value is null ? parts[0] : parts.Length > 1 ? parts[1] : parts[0];
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
