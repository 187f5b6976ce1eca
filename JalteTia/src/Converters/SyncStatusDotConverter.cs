using System.Globalization;
using Avalonia.Data.Converters;

namespace JalteTia.Converters;

/// <summary>
/// Sync status class ("online", "offline", "blocked", "neutral") to the fill of the status dot.
/// </summary>
public sealed class SyncStatusDotConverter : IValueConverter
{
    public static readonly SyncStatusDotConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        ResourceBrush.Get((value as string) switch
        {
            "online" => "SuccessBrush",
            "offline" => "WarningBrush",
            "blocked" => "DangerBrush",
            _ => "TextTertiaryBrush"
        });

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
