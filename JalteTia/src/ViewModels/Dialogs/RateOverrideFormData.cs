/*
 * Holds an optional override rate and the reason entered for it.
 */
namespace JalteTia.ViewModels.Dialogs;

public record RateOverrideFormData(decimal? RateOverride, string Reason);
