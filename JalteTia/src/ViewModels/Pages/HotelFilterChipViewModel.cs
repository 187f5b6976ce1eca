/*
 * Holds one filter chip's fixed id and label, with selection as an observable property a bound
 * view can toggle and watch.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalteTia.ViewModels.Pages;

/// <summary>A single selectable filter chip.</summary>
public partial class HotelFilterChipViewModel : ObservableObject
{
    public int Id { get; }
    public string Label { get; }

    [ObservableProperty] private bool _isSelected;

    public HotelFilterChipViewModel(int id, string label, bool isSelected = false)
    {
        Id = id;
        Label = label;
        // Assigning the backing field directly means construction raises no change notification.
        _isSelected = isSelected;
    }
}
