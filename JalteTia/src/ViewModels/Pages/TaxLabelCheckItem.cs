/*
 * Pairs a fixed tax label, name and rate with a selection flag whose generated IsSelected property
 * raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalteTia.ViewModels.Pages;

public partial class TaxLabelCheckItem : ObservableObject
{
    public string Label { get; }
    public string Name { get; }
    public decimal Rate { get; }

    [ObservableProperty]
    private bool _isSelected;

    public TaxLabelCheckItem(string label, string name, decimal rate, bool isSelected = false)
    {
        Label = label;
        Name = name;
        Rate = rate;
        // Assigns the backing field directly, so setting the initial value raises no change
        // notification.
        _isSelected = isSelected;
    }
}
