using Avalonia.Controls;

namespace JalteTia.Views.Pages;

public partial class AdvanceInvoicesPageView : UserControl
{
}
