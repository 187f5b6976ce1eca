/*
 * Backs the rate override form. The constructor pre-fills the text box from any existing override.
 * Each TryBuild method either produces a RateOverrideFormData or sets ErrorMessage and returns
 * false. Apply needs a reason and a non-negative rate, while Clear needs only a reason and yields
 * a null rate.
 */
using System;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalteTia.ViewModels.Dialogs;

public partial class RateOverrideDialogViewModel : ObservableObject
{
    [ObservableProperty] private decimal _quotedRate;
    [ObservableProperty] private decimal? _currentOverride;
    [ObservableProperty] private string _overrideText = string.Empty;
    [ObservableProperty] private string _reason = string.Empty;
    [ObservableProperty] private string? _errorMessage;

    public RateOverrideDialogViewModel(decimal nightlyRate, decimal? currentOverride)
    {
        QuotedRate = nightlyRate;
        CurrentOverride = currentOverride;
        // Formats with two decimals and a period in any culture, so 85.5 becomes "85.50", which
        // the invariant parse below reads back.
        OverrideText = currentOverride.HasValue
            ? currentOverride.Value.ToString("0.00", CultureInfo.InvariantCulture)
            : string.Empty;
    }

    public bool TryBuildApplyData(out RateOverrideFormData? data)
    {
        // Clears any earlier error, so a successful call leaves no stale message.
        ErrorMessage = null;
        data = null;

        if (string.IsNullOrWhiteSpace(Reason))
        {
            ErrorMessage = "Reason is required.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(OverrideText))
        {
            ErrorMessage = "Enter a rate, or use Clear to remove the override.";
            return false;
        }

        // Commas are turned into periods before the invariant parse, so "85,50" reads as 85.50. A
        // parse failure and a negative value both end up here.
        if (!decimal.TryParse(OverrideText.Trim().Replace(',', '.'), NumberStyles.Number,
                CultureInfo.InvariantCulture, out var parsedRate) || parsedRate < 0)
        {
            ErrorMessage = "Invalid rate value.";
            return false;
        }

        data = new RateOverrideFormData(parsedRate, Reason.Trim());
        return true;
    }

    public bool TryBuildClearData(out RateOverrideFormData? data)
    {
        ErrorMessage = null;
        data = null;

        if (string.IsNullOrWhiteSpace(Reason))
        {
            ErrorMessage = "Reason is required.";
            return false;
        }

        // A null rate marks removal of the override. The reason is still required and is trimmed.
        data = new RateOverrideFormData(null, Reason.Trim());
        return true;
    }
}
