/*
 * Code-behind for an Avalonia user control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace JalteTia.Views;

public partial class FirstRunSetupView : UserControl
{
    public FirstRunSetupView()
    {
        // Without this call, the control shows none of its markup-defined content.
        InitializeComponent();
    }
}
