using System.Globalization;
using Avalonia.Data.Converters;

namespace JalteTia.Converters;

/// <summary>
/// Status pill background from IsActive: green for active, grey for archived.
/// </summary>
public sealed class ActiveBgConverter : IValueConverter
{
    public static readonly ActiveBgConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        ResourceBrush.Get(value is true ? "SuccessBgBrush" : "BgSurfaceAltBrush");

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
