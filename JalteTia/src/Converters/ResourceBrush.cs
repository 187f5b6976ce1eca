using Avalonia.Controls;
using Avalonia.Media;

namespace JalteTia.Converters;

/// <summary>
/// Looks a brush up in the App resources, so converters use the same colours as the views.
/// </summary>
internal static class ResourceBrush
{
    public static IBrush Get(string key) =>
        Avalonia.Application.Current?.TryFindResource(key, out var value) == true && value is IBrush brush
            ? brush
            : Brushes.Transparent;
}
