using CommunityToolkit.Mvvm.ComponentModel;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>A category chip of the room-service picker; Id 0 stands for "All".</summary>
public partial class CategoryPickerViewModel : ObservableObject
{
    public int Id { get; }
    public string Name { get; }
    public int? ParentId { get; }

    [ObservableProperty] private bool _isSelected;

    public CategoryPickerViewModel(int id, string name, int? parentId = null)
    {
        Id = id;
        Name = name;
        ParentId = parentId;
    }
}
