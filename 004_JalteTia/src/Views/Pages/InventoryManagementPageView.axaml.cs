using Avalonia.Controls;
using Avalonia.Controls.Templates;
using JalteTia.ViewModels.Pages;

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

        // Each list's rows come from the builder pieces (InventoryPageBuilder).
        StockList.ItemTemplate = Row<StockRowItem>(InventoryPageBuilder.BuildStockRow);
        PurchaseOrderList.ItemTemplate = Row<PurchaseOrderRowItem>(InventoryPageBuilder.BuildView);
        SupplierList.ItemTemplate = Row<SupplierRowItem>(InventoryPageBuilder.Build_2);
        StockTakeList.ItemTemplate = Row<StockTakeLine>(InventoryPageBuilder.BuildInventoryLayout);
        POLineList.ItemTemplate = Row<POEntryLine>(InventoryPageBuilder.BuildItemEntryRow);
        PODetailList.ItemTemplate = Row<POLineRowItem>(InventoryPageBuilder.BuildItemSummaryRow);
        ReceiveList.ItemTemplate = Row<ReceiveLineItem>(InventoryPageBuilder.BuildPage);
    }

    private static IDataTemplate Row<T>(Func<IServiceProvider, object> build) =>
        new FuncDataTemplate<T>((_, _) => (Control)build(null!));
}
