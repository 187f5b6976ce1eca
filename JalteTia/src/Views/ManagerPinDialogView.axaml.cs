using Avalonia.Controls;

namespace JalteTia.Views;

public partial class ManagerPinDialogView : UserControl
{
    public ManagerPinDialogView()
    {
        InitializeComponent();
    }
}
