using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace JalteTia.Views.Pages
{
    public partial class PosProductGridPageView : UserControl
    {
        public PosProductGridPageView()
        {
            // Builds the AXAML tree; the item buttons find their commands through the inherited
            // DataContext.
            InitializeComponent();
        }
    }
}
