using Avalonia.Controls;

namespace JalteTia.Views;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        InitializeComponent();
        // The PIN can be typed at once, without clicking the box first.
        PinBox.AttachedToVisualTree += (_, _) => PinBox.Focus();
    }
}
