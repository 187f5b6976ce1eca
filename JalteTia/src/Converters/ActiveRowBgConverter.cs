using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace JalteTia.Converters;

/// <summary>
/// Row background from IsActive: active rows stay clear, archived rows get the alternate surface
/// tint.
/// </summary>
public sealed class ActiveRowBgConverter : IValueConverter
{
    public static readonly ActiveRowBgConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is false ? ResourceBrush.Get("BgSurfaceAltBrush") : Brushes.Transparent;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
