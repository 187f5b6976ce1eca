/*
 * Avalonia user control whose constructor loads the controls declared in its matching XAML.
 */
using Avalonia.Controls;

namespace JalteTia.Views.Pages;

public partial class ProductManagementPageView : UserControl {
    public ProductManagementPageView() {
        InitializeComponent();
    }
}
