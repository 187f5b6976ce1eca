/*
 * Avalonia user control whose constructor only loads its layout from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using JalteTia.Converters;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

public partial class CustomerManagementPageView : UserControl
{
    public CustomerManagementPageView()
    {
        // Creates the controls declared in the markup, so it must run before any code uses them.
        InitializeComponent();
    }
}
