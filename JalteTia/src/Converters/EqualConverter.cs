using System.Globalization;
using Avalonia.Data.Converters;

namespace JalteTia.Converters;

/// <summary>
/// True when the value's text equals the parameter ("Active", "Network", "0"...). The parameter
/// "negative" instead asks whether a number is below zero.
/// </summary>
public sealed class EqualConverter : IValueConverter
{
    public static readonly EqualConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var expected = parameter?.ToString();
        if (expected == "negative")
        {
            return value switch
            {
                decimal d => d < 0,
                double d => d < 0,
                float f => f < 0,
                int i => i < 0,
                long l => l < 0,
                _ => false
            };
        }

        return string.Equals(value?.ToString(), expected, StringComparison.Ordinal);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
