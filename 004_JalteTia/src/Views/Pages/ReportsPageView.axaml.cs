using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace JalteTia.Views.Pages;

public partial class ReportsPageView : UserControl
{
    public ReportsPageView()
    {
        // Loads the layout from markup; named controls exist only after this.
        InitializeComponent();
        // The row builders are the lists' item templates; they do not use their service provider.
        PaymentTypeList.ItemTemplate = Template(ReportsPageBuilder.BuildSummaryGrid);
        ProductList.ItemTemplate = Template(ReportsPageBuilder.BuildHeaderBar);
        CategoryList.ItemTemplate = Template(ReportsPageBuilder.BuildContent);
        DailyList.ItemTemplate = Template(ReportsPageBuilder.BuildRoot);
        InvoiceTypeList.ItemTemplate = Template(ReportsPageBuilder.BuildView);
    }

    private static FuncDataTemplate<object> Template(Func<IServiceProvider, object> build) =>
        new((_, _) => (Control)build(null!));
}
