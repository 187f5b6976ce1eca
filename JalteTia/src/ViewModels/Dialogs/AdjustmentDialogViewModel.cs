using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>
/// The folio adjustment form (AdjustmentDialog): a charge or a credit with description, quantity,
/// unit price, tax label and reason. The dialog returns the form data; the checkout dialog then
/// asks for the manager PIN and posts it.
/// </summary>
public partial class AdjustmentDialogViewModel : ObservableObject
{
    public IReadOnlyList<string> TaxLabels { get; }

    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private string _quantityText = "1";
    [ObservableProperty] private string _unitPriceText = string.Empty;
    [ObservableProperty] private bool _isCredit;
    [ObservableProperty] private string _selectedTaxLabel;
    [ObservableProperty] private string _reason = string.Empty;
    [ObservableProperty] private string? _errorMessage;

    public AdjustmentDialogViewModel(IReadOnlyList<string> taxLabels)
    {
        TaxLabels = taxLabels;
        _selectedTaxLabel = taxLabels[0];
    }

    public bool TryBuildData(out AdjustmentFormData? data)
    {
        ErrorMessage = null;
        data = null;

        if (string.IsNullOrWhiteSpace(Description))
        {
            ErrorMessage = "Description is required.";
            return false;
        }

        if (!decimal.TryParse(QuantityText.Trim().Replace(',', '.'), NumberStyles.Number,
                CultureInfo.InvariantCulture, out var quantity) || quantity <= 0)
        {
            ErrorMessage = "Quantity must be a positive number.";
            return false;
        }

        if (!decimal.TryParse(UnitPriceText.Trim().Replace(',', '.'), NumberStyles.Number,
                CultureInfo.InvariantCulture, out var price) || price <= 0)
        {
            ErrorMessage = "Unit price must be a positive number.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(Reason))
        {
            ErrorMessage = "Reason is required.";
            return false;
        }

        data = new AdjustmentFormData(Description.Trim(), quantity, IsCredit ? -price : price,
            SelectedTaxLabel, Reason.Trim());
        return true;
    }
}
