using Avalonia.Controls;

namespace JalteTia.Views;

public partial class ShellView : UserControl
{
    public ShellView()
    {
        InitializeComponent();
    }
}
