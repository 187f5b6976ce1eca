namespace JalteTia.Views.Pages;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

public partial class SettingsPageView : UserControl
{
}
