using Avalonia.Controls;

namespace JalteTia.Views.Pages;

public partial class ReportsPageView : UserControl
{
    public ReportsPageView()
    {
        // Loads the layout from markup; named controls exist only after this.
        InitializeComponent();
    }
}
