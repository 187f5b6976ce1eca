using System.Globalization;
using Avalonia.Data.Converters;

namespace JalteTia.Converters;

/// <summary>
/// Amount to money text with two decimals ("1,234.50"). A parameter is a composite format applied
/// to that text, e.g. "{0} each" or "-{0}".
/// </summary>
public sealed class MoneyConverter : IValueConverter
{
    public static readonly MoneyConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is null)
            return string.Empty;

        var text = value switch
        {
            decimal d => d.ToString("N2", culture),
            double d => d.ToString("N2", culture),
            float f => f.ToString("N2", culture),
            int i => i.ToString("N2", culture),
            long l => l.ToString("N2", culture),
            _ => value.ToString() ?? string.Empty
        };

        return parameter is string format && format.Length > 0
            ? string.Format(culture, format, text)
            : text;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
