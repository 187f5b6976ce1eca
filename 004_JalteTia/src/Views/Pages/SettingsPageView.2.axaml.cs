using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace JalteTia.Views.Pages;

public partial class SettingsPageView : UserControl
{
    /// <summary>
    /// Loads the XAML whose DataTemplates map each section view model to its editor.
    /// </summary>
    public SettingsPageView() => AvaloniaXamlLoader.Load(this);
}
