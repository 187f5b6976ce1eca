/*
 * Builds the inventory screen's controls, then gives seven lists an item template that builds each
 * row from its item through a static InventoryPageBuilder method.
 */
using Avalonia.Controls;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

/// <summary>
/// Inventory Management screen code-behind.
/// </summary>
public partial class InventoryManagementPageView : UserControl
{
    public InventoryManagementPageView()
    {
        // This call must come first because it creates the named lists; assigning templates before
        // it would touch fields that are still null.
        InitializeComponent();

        // Each list's rows come from the builder pieces (InventoryPageBuilder).
        StockList.ItemTemplate = RowTemplate.Of<StockRowItem>(InventoryPageBuilder.BuildStockRow);
        PurchaseOrderList.ItemTemplate = RowTemplate.Of<PurchaseOrderRowItem>(InventoryPageBuilder.BuildPurchaseOrderRow);
        SupplierList.ItemTemplate = RowTemplate.Of<SupplierRowItem>(InventoryPageBuilder.BuildSupplierRow);
        StockTakeList.ItemTemplate = RowTemplate.Of<StockTakeLine>(InventoryPageBuilder.BuildStockTakeRow);
        // Order lines use two lists with different item types and builders: entry rows here,
        // summary rows below.
        POLineList.ItemTemplate = RowTemplate.Of<POEntryLine>(InventoryPageBuilder.BuildItemEntryRow);
        PODetailList.ItemTemplate = RowTemplate.Of<POLineRowItem>(InventoryPageBuilder.BuildItemSummaryRow);
        ReceiveList.ItemTemplate = RowTemplate.Of<ReceiveLineItem>(InventoryPageBuilder.BuildReceiveRow);
    }}
