using Avalonia.Controls;

namespace JalteTia.Views.Pages;

/// <summary>
/// Inventory Management screen code-behind.
/// </summary>
public partial class InventoryManagementPageView : UserControl
{
    public InventoryManagementPageView()
    {
        // Loads the compiled layout; named controls stay unset until this runs.
        InitializeComponent();
    }
}
