using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace JalteTia.Views.Pages;

public partial class PrinterSettingsView : UserControl
{
    /// <summary>
    /// Loads the printer section's XAML.
    /// </summary>
    public PrinterSettingsView() => AvaloniaXamlLoader.Load(this);
}
