/*
 * Avalonia user control whose constructor builds its content from markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace JalteTia.Views.Controls;

public partial class PrinterConnectionView : UserControl
{
    public PrinterConnectionView()
    {
        // Without this call, the control shows none of its markup-defined children.
        InitializeComponent();
    }
}
