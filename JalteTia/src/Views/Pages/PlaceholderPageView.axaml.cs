/*
 * Code-behind whose constructor only loads the page's markup through InitializeComponent.
 */
using Avalonia.Controls;

namespace JalteTia.Views.Pages;

public partial class PlaceholderPageView : UserControl
{
    public PlaceholderPageView()
    {
        InitializeComponent();
    }
}
