using Avalonia.Controls;

namespace JalteTia.Views.Pages;

public partial class ReportsPageView : UserControl
{
    public ReportsPageView()
    {
        // Must run before the template assignments below, because it loads the XAML and fills in
        // the named list fields they use.
        InitializeComponent();
        // The row builders are the lists' item templates.
        PaymentTypeList.ItemTemplate = RowTemplate.Of<object>(ReportsPageBuilder.BuildPaymentTypeRow);
        // Each list gets its own row builder, so changing one report's rows means changing only
        // its builder.
        ProductList.ItemTemplate = RowTemplate.Of<object>(ReportsPageBuilder.BuildProductRow);
        CategoryList.ItemTemplate = RowTemplate.Of<object>(ReportsPageBuilder.BuildCategoryRow);
        DailyList.ItemTemplate = RowTemplate.Of<object>(ReportsPageBuilder.BuildDailyRow);
        InvoiceTypeList.ItemTemplate = RowTemplate.Of<object>(ReportsPageBuilder.BuildInvoiceTypeRow);
    }}
