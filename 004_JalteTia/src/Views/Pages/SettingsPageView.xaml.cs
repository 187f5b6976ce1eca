using Avalonia.Controls;

namespace JalteTia.Views.Pages;

/// <summary>Interaction logic for SettingsPageView.xaml</summary>
public partial class SettingsPageView : UserControl
{
    /// <summary>
    /// Sets no DataContext itself; the XAML bindings use whichever one is inherited or assigned.
    /// </summary>
    public SettingsPageView() { InitializeComponent(); }
}
