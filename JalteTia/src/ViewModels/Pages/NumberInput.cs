namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Numbers typed into the page forms.
/// </summary>
internal static class NumberInput
{
    /// <summary>
    /// The text read with a comma or a point as its decimal separator, as the hotel dialogs read
    /// numbers; null when blank or unreadable.
    /// </summary>
    public static decimal? ParseDecimal(string? text) =>
        HotelPageViewModel.TryParseDecimal(text, out var value) ? value : null;
}
