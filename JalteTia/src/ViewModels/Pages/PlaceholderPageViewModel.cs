/*
 * Carries a page title and a message, both fixed at construction, for a view to bind to.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalteTia.ViewModels.Pages;

public class PlaceholderPageViewModel : ObservableObject
{
    public PlaceholderPageViewModel(string pageTitle, string comingSoonMessage)
    {
        PageTitle = pageTitle;
        ComingSoonMessage = comingSoonMessage;
    }

    /// <summary>
    /// Get-only, so it never raises a change notification.
    /// </summary>
    public string PageTitle { get; }

    public string ComingSoonMessage { get; }
}
