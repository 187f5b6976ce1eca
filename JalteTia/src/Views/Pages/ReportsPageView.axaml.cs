using Avalonia.Controls;

namespace JalteTia.Views.Pages;

public partial class ReportsPageView : UserControl
{
    public ReportsPageView()
    {
        // Loads the layout from markup; named controls exist only after this.
        InitializeComponent();
        // The row builders are the lists' item templates.
        PaymentTypeList.ItemTemplate = RowTemplate.Of<object>(ReportsPageBuilder.BuildSummaryGrid);
        ProductList.ItemTemplate = RowTemplate.Of<object>(ReportsPageBuilder.BuildHeaderBar);
        CategoryList.ItemTemplate = RowTemplate.Of<object>(ReportsPageBuilder.BuildContent);
        DailyList.ItemTemplate = RowTemplate.Of<object>(ReportsPageBuilder.BuildRoot);
        InvoiceTypeList.ItemTemplate = RowTemplate.Of<object>(ReportsPageBuilder.BuildView);
    }}
