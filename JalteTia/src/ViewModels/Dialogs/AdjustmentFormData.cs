namespace JalteTia.ViewModels.Dialogs;

/// <summary>
/// A folio adjustment as the adjustment dialog returns it; a credit has a negative
/// SignedUnitPrice.
/// </summary>
public record AdjustmentFormData(string Description, decimal Quantity, decimal SignedUnitPrice, string TaxLabel, string Reason);
