/*
 * Code-behind for a user control whose content comes from its paired markup.
 */
using Avalonia.Controls;
using JalteTia.ViewModels;
using Avalonia.Interactivity;

namespace JalteTia.Views.Pages;

public partial class AboutSectionView : UserControl
{
    public AboutSectionView()
    {
        // Builds the control tree declared in the markup.
        InitializeComponent();
    }
}
