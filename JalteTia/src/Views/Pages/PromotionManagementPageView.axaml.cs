/*
 * Avalonia user control whose constructor builds its content from paired markup.
 */
using Avalonia.Controls;

namespace JalteTia.Views.Pages;

public partial class PromotionManagementPageView : UserControl
{
    public PromotionManagementPageView()
    {
        // Loads the markup; child controls don't exist before this call.
        InitializeComponent();
    }
}
