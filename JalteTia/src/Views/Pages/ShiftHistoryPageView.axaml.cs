/*
 * Code-behind for an Avalonia user control; it only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace JalteTia.Views.Pages
{
    public partial class ShiftHistoryPageView : UserControl
    {
        public ShiftHistoryPageView()
        {
            // Builds the control tree from markup before named controls are accessed.
            InitializeComponent();
        }
    }
}
