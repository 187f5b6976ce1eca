using System.Globalization;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Numbers typed into the page forms.
/// </summary>
internal static class NumberInput
{
    /// <summary>
    /// The text read in the current culture, else in the invariant one; null when blank or unreadable.
    /// </summary>
    public static decimal? ParseDecimal(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var value)) return value;
        return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value) ? value : null;
    }
}
