using System.Globalization;
using Avalonia.Data.Converters;

namespace JalteTia.Converters;

/// <summary>
/// Tree depth to the indent width in pixels (20 per level), bound to a spacer's Width.
/// </summary>
public sealed class DepthToMarginConverter : IValueConverter
{
    public static readonly DepthToMarginConverter Instance = new();
    private const double IndentPerLevel = 20;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int depth && depth > 0 ? depth * IndentPerLevel : 0d;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
