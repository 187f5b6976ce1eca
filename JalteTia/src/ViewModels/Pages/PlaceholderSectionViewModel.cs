using CommunityToolkit.Mvvm.ComponentModel;

namespace JalteTia.ViewModels.Pages;

/// <summary>A settings section that has no editor: its title and a message.</summary>
public class PlaceholderSectionViewModel : ObservableObject
{
    public PlaceholderSectionViewModel(string placeholderTitle, string message)
    {
        PlaceholderTitle = placeholderTitle;
        Message = message;
    }

    public string DisplayName => PlaceholderTitle;
    public string PlaceholderTitle { get; }
    public string Message { get; }
}
