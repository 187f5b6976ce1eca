using Avalonia.Controls;

namespace JalteTia.Views.Pages;

public partial class RestaurantTablesPageView : UserControl
{
    public RestaurantTablesPageView()
    {
        InitializeComponent();
    }
}
