using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace JalteTia.Views.Pages;

public partial class SettingsPageView : UserControl
{
    public SettingsPageView()
    {
        // Loads the AXAML layout; without it the page shows nothing.
        InitializeComponent();
    }
}
