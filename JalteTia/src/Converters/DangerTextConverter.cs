using System.Globalization;
using Avalonia.Data.Converters;

namespace JalteTia.Converters;

/// <summary>
/// True (danger / error) gives the danger text colour, false the normal one.
/// </summary>
public sealed class DangerTextConverter : IValueConverter
{
    public static readonly DangerTextConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        ResourceBrush.Get(value is true ? "DangerBrush" : "TextPrimaryBrush");

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
