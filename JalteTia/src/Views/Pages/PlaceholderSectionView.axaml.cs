/*
 * Avalonia user control whose content comes entirely from its AXAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace JalteTia.Views.Pages;

public partial class PlaceholderSectionView : UserControl
{
    public PlaceholderSectionView()
    {
        // Loads that markup; skipping it leaves the control empty.
        InitializeComponent();
    }
}
