using Avalonia.Controls;

namespace JalteTia.Views.Pages;

/// <summary>
/// Page do Historial de Adiantamentos.
/// </summary>
public partial class AdvanceInvoicesPageView : UserControl
{
    public AdvanceInvoicesPageView()
    {
        // Loads the markup, which also creates its own view model as DataContext.
        InitializeComponent();
    }
}
