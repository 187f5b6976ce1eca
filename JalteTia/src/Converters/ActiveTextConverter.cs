using System.Globalization;
using Avalonia.Data.Converters;

namespace JalteTia.Converters;

/// <summary>
/// IsActive to the status text "Active" or "Archived".
/// </summary>
public sealed class ActiveTextConverter : IValueConverter
{
    public static readonly ActiveTextConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Active" : "Archived";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
