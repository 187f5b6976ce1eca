/*
 * Wraps one catalog amenity item as a dialog row, copying its id, name and icon once and exposing
 * a selection flag that can be toggled and is observed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using JalteTia.Application.Hotel.Catalog.Queries;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>
/// Selectable amenity row.
/// </summary>
public partial class AmenitySelectionViewModel : ObservableObject
{
    public int Id { get; }
    public string Name { get; }
    public string? Icon { get; }

    [ObservableProperty] private bool _isSelected;

    public AmenitySelectionViewModel(AmenityItem item, bool isSelected)
    {
        Id = item.Id;
        Name = item.Name;
        Icon = item.Icon;
        // Sets the backing field directly, so the starting state raises no change notification.
        _isSelected = isSelected;
    }
}
