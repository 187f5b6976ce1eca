using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Inventory.Commands;
using JalteTia.Application.Inventory.Queries;
using JalteTia.Application.Sync;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>A row of the stock overview; Status is 0 OK, 1 Low, 2 Out (the row's labels).</summary>
public record StockRowItem(int Id, string Name, string Unit, decimal CurrentStock, decimal? MinStockLevel, int Status)
{
    // The purchase-order line's product search shows and filters by this text.
    public override string ToString() => Name;
}

public record PurchaseOrderRowItem(int Id, string SupplierName, POStatus Status, string? Notes, DateTime CreatedAt, int LineCount)
{
    public string DisplayId => $"PO-{Id}";

    public string StatusText => Status switch
    {
        POStatus.PartiallyReceived => "Partial",
        _ => Status.ToString(),
    };
}

public record SupplierRowItem(int Id, string Name, string? ContactName, string? Phone, string? Email, bool IsActive)
{
    public override string ToString() => Name;
}

public record POLineRowItem(int Id, string LineProductName, decimal OrderedQty, decimal ReceivedQty, decimal UnitCost);

/// <summary>A line of the purchase order being written.</summary>
public partial class POEntryLine : ObservableObject
{
    [ObservableProperty] private StockRowItem? _selectedProduct;
    [ObservableProperty] private string _orderedQtyText = string.Empty;
    [ObservableProperty] private string _unitCostText = string.Empty;
}

/// <summary>A line of the goods receipt: what is still due and what arrives now.</summary>
public partial class ReceiveLineItem : ObservableObject
{
    public ReceiveLineItem(int lineId, string productName, decimal remaining, decimal previouslyReceived)
    {
        LineId = lineId;
        ProductName = productName;
        Remaining = remaining;
        PreviouslyReceived = previouslyReceived;
        _receiveQtyText = remaining.ToString("G", CultureInfo.CurrentCulture);
    }

    public int LineId { get; }
    public string ProductName { get; }
    public decimal Remaining { get; }
    public decimal PreviouslyReceived { get; }

    [ObservableProperty] private string _receiveQtyText;
}

/// <summary>A line of the stock-take count sheet.</summary>
public partial class StockTakeLine : ObservableObject
{
    public StockTakeLine(int productId, string productName, string unit, decimal expectedQty, decimal countedQty)
    {
        ProductId = productId;
        ProductName = productName;
        Unit = unit;
        ExpectedQty = expectedQty;
        _countedQty = countedQty;
    }

    public int ProductId { get; }
    public string ProductName { get; }
    public string Unit { get; }
    public decimal ExpectedQty { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Variance))]
    private decimal _countedQty;

    public decimal Variance => CountedQty - ExpectedQty;
}

/// <summary>
/// Inventory (Pro module, shown when Inventory.ManagementEnabled is on): stock overview and low
/// stock, stock adjustment, purchase orders with goods receipt, suppliers and stock take.
/// </summary>
public partial class InventoryManagementPageViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private StockRowItem? _adjustItem;
    private int? _editingSupplierId;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OpenAdjustFormCommand), nameof(SaveAdjustmentCommand),
        nameof(NewSupplierCommand), nameof(EditSupplierCommand), nameof(SaveSupplierCommand))]
    private bool _canWriteCatalog;

    [ObservableProperty] private string _selectedTab = "Stock";
    [ObservableProperty] private string? _statusMessage;

    public ObservableCollection<StockRowItem> StockItems { get; } = new();
    public ObservableCollection<LowStockProductDto> LowStockItems { get; } = new();
    public ObservableCollection<PurchaseOrderRowItem> PurchaseOrders { get; } = new();
    public ObservableCollection<SupplierRowItem> Suppliers { get; } = new();

    /// <summary>The products a purchase-order line can name (the tracked ones of the overview).</summary>
    public ObservableCollection<StockRowItem> AvailableProducts { get; } = new();

    // Adjust stock
    [ObservableProperty] private bool _isAdjustFormVisible;
    [ObservableProperty] private string _adjustProductName = string.Empty;
    [ObservableProperty] private string _adjustQuantityText = string.Empty;
    [ObservableProperty] private string _adjustReason = string.Empty;
    [ObservableProperty] private string? _adjustError;

    // Purchase order form
    [ObservableProperty] private bool _isPOFormVisible;
    [ObservableProperty] private SupplierRowItem? _selectedSupplier;
    [ObservableProperty] private string _poNotes = string.Empty;
    [ObservableProperty] private string? _poFormError;
    public ObservableCollection<POEntryLine> POLines { get; } = new();

    // Purchase order detail and goods receipt
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanReceiveSelectedPO))]
    private PurchaseOrderRowItem? _selectedPO;

    [ObservableProperty] private bool _isPODetailVisible;
    [ObservableProperty] private bool _isReceiving;
    [ObservableProperty] private string? _receiveError;
    public ObservableCollection<POLineRowItem> PODetailLines { get; } = new();
    public ObservableCollection<ReceiveLineItem> ReceiveLines { get; } = new();

    public bool CanReceiveSelectedPO => SelectedPO is not null && SelectedPO.Status != POStatus.Received;

    // Supplier form
    [ObservableProperty] private bool _isSupplierFormVisible;
    [ObservableProperty] private string _supplierFormTitle = "New Supplier";
    [ObservableProperty] private string _supplierName = string.Empty;
    [ObservableProperty] private string _supplierContactName = string.Empty;
    [ObservableProperty] private string _supplierPhone = string.Empty;
    [ObservableProperty] private string _supplierEmail = string.Empty;
    [ObservableProperty] private bool _supplierIsActive = true;
    [ObservableProperty] private string? _supplierFormError;

    // Stock take
    [ObservableProperty] private bool _isStockTakeActive;
    [ObservableProperty] private string? _stockTakeMessage;
    public ObservableCollection<StockTakeLine> StockTakeLines { get; } = new();

    /// <summary>The latest load; tests and callers await it after the constructor.</summary>
    public Task Loading { get; private set; }

    public InventoryManagementPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        Loading = InitializeAsync();
    }

    private async Task InitializeAsync()
    {
        try
        {
            CanWriteCatalog = await _serviceProvider.GetRequiredService<ICatalogWritePolicy>().CanWriteCatalogAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
        await LoadAsync();
    }

    /// <summary>Reloads the overview, low stock, purchase orders and suppliers.</summary>
    public async Task LoadAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            var stock = await mediator.Send(new GetStockOverviewQuery());
            StockItems.Clear();
            AvailableProducts.Clear();
            foreach (var s in stock)
            {
                var row = new StockRowItem(s.Id, s.Name, s.Unit, s.CurrentStock, s.MinStockLevel, (int)s.Status);
                StockItems.Add(row);
                AvailableProducts.Add(row);
            }

            LowStockItems.Clear();
            foreach (var low in await mediator.Send(new GetLowStockProductsQuery()))
                LowStockItems.Add(low);

            PurchaseOrders.Clear();
            foreach (var po in await mediator.Send(new GetPurchaseOrdersQuery()))
                PurchaseOrders.Add(new PurchaseOrderRowItem(po.Id, po.SupplierName, po.Status, po.Notes, po.CreatedAt.ToLocalTime(), po.LineCount));

            Suppliers.Clear();
            foreach (var s in await mediator.Send(new GetSuppliersQuery(IncludeInactive: true)))
                Suppliers.Add(new SupplierRowItem(s.Id, s.Name, s.ContactPerson, s.Phone, s.Email, s.IsActive));
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void SelectTab(string tab) => SelectedTab = tab;

    // ----------------------- Adjust stock -----------------------

    [RelayCommand(CanExecute = nameof(CanWriteCatalog))]
    private void OpenAdjustForm(StockRowItem item)
    {
        _adjustItem = item;
        AdjustProductName = item.Name;
        AdjustQuantityText = string.Empty;
        AdjustReason = string.Empty;
        AdjustError = null;
        IsAdjustFormVisible = true;
    }

    [RelayCommand]
    private void CancelAdjust() => IsAdjustFormVisible = false;

    [RelayCommand(CanExecute = nameof(CanWriteCatalog))]
    private async Task SaveAdjustment()
    {
        if (_adjustItem is null)
            return;
        AdjustError = null;
        // An unreadable quantity goes on as 0, which the validator refuses.
        var quantity = NumberInput.ParseDecimal(AdjustQuantityText) ?? 0m;
        if (await SendAsync(new AdjustStockCommand(_adjustItem.Id, quantity, AdjustReason, _cashierId), e => AdjustError = e))
        {
            StatusMessage = $"Stock of \"{_adjustItem.Name}\" adjusted by {quantity:G}";
            IsAdjustFormVisible = false;
            await LoadAsync();
        }
    }

    // ----------------------- Purchase orders -----------------------

    [RelayCommand]
    private void NewPurchaseOrder()
    {
        SelectedSupplier = Suppliers.FirstOrDefault(s => s.IsActive);
        PoNotes = string.Empty;
        PoFormError = null;
        POLines.Clear();
        POLines.Add(new POEntryLine());
        IsPOFormVisible = true;
    }

    [RelayCommand]
    private void AddPOLine() => POLines.Add(new POEntryLine());

    [RelayCommand]
    private void RemovePOLine(POEntryLine line) => POLines.Remove(line);

    [RelayCommand]
    private void CancelPurchaseOrder() => IsPOFormVisible = false;

    [RelayCommand]
    private async Task SavePurchaseOrder()
    {
        PoFormError = null;
        if (SelectedSupplier is null)
        {
            PoFormError = "Choose a supplier";
            return;
        }

        var lines = new List<POLineInput>();
        foreach (var line in POLines)
        {
            if (line.SelectedProduct is null)
            {
                PoFormError = "Choose a product for every line";
                return;
            }
            lines.Add(new POLineInput(line.SelectedProduct.Id, NumberInput.ParseDecimal(line.OrderedQtyText) ?? 0m, NumberInput.ParseDecimal(line.UnitCostText) ?? 0m));
        }
        if (lines.Count == 0)
        {
            PoFormError = "Add at least one line";
            return;
        }

        var notes = string.IsNullOrWhiteSpace(PoNotes) ? null : PoNotes;
        if (await SendAsync(new CreatePurchaseOrderCommand(SelectedSupplier.Id, lines, notes, _cashierId), e => PoFormError = e))
        {
            StatusMessage = $"Purchase order for \"{SelectedSupplier.Name}\" created";
            IsPOFormVisible = false;
            await LoadAsync();
        }
    }

    [RelayCommand]
    private async Task ViewPODetail(PurchaseOrderRowItem po)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var detail = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new GetPurchaseOrderDetailQuery(po.Id));
            SelectedPO = new PurchaseOrderRowItem(detail.Id, detail.SupplierName, detail.Status, detail.Notes,
                detail.CreatedAt.ToLocalTime(), detail.Lines.Count);

            PODetailLines.Clear();
            ReceiveLines.Clear();
            foreach (var l in detail.Lines)
            {
                PODetailLines.Add(new POLineRowItem(l.Id, l.ProductName, l.OrderedQty, l.ReceivedQty, l.UnitCost));
                var remaining = l.OrderedQty - l.ReceivedQty;
                if (remaining > 0)
                    ReceiveLines.Add(new ReceiveLineItem(l.Id, l.ProductName, remaining, l.ReceivedQty));
            }

            IsReceiving = false;
            ReceiveError = null;
            IsPODetailVisible = true;
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void ClosePODetail() => IsPODetailVisible = false;

    [RelayCommand]
    private void StartReceive() => IsReceiving = true;

    [RelayCommand]
    private async Task ConfirmReceive()
    {
        if (SelectedPO is null)
            return;
        ReceiveError = null;
        // Blank or zero lines are not part of this delivery; others go to the validator as typed.
        var received = ReceiveLines
            .Select(l => new ReceivedLineInput(l.LineId, NumberInput.ParseDecimal(l.ReceiveQtyText) ?? 0m))
            .Where(l => l.ReceivedQty != 0)
            .ToList();

        if (await SendAsync(new ReceiveGoodsCommand(SelectedPO.Id, received, _cashierId), e => ReceiveError = e))
        {
            StatusMessage = $"Goods received for {SelectedPO.DisplayId}";
            IsPODetailVisible = false;
            await LoadAsync();
        }
    }

    // ----------------------- Suppliers -----------------------

    [RelayCommand(CanExecute = nameof(CanWriteCatalog))]
    private void NewSupplier() => OpenSupplierForm(null);

    [RelayCommand(CanExecute = nameof(CanWriteCatalog))]
    private void EditSupplier(SupplierRowItem supplier) => OpenSupplierForm(supplier);

    private void OpenSupplierForm(SupplierRowItem? supplier)
    {
        _editingSupplierId = supplier?.Id;
        SupplierFormTitle = supplier is null ? "New Supplier" : "Edit Supplier";
        SupplierName = supplier?.Name ?? string.Empty;
        SupplierContactName = supplier?.ContactName ?? string.Empty;
        SupplierPhone = supplier?.Phone ?? string.Empty;
        SupplierEmail = supplier?.Email ?? string.Empty;
        SupplierIsActive = supplier?.IsActive ?? true;
        SupplierFormError = null;
        IsSupplierFormVisible = true;
    }

    [RelayCommand]
    private void CancelSupplier() => IsSupplierFormVisible = false;

    [RelayCommand(CanExecute = nameof(CanWriteCatalog))]
    private async Task SaveSupplier()
    {
        SupplierFormError = null;
        var command = new SaveSupplierCommand(_editingSupplierId, SupplierName, Blank(SupplierContactName),
            Blank(SupplierPhone), Blank(SupplierEmail), SupplierIsActive);
        if (await SendAsync(command, e => SupplierFormError = e))
        {
            StatusMessage = $"Supplier \"{SupplierName.Trim()}\" saved";
            IsSupplierFormVisible = false;
            await LoadAsync();
        }
    }

    // ----------------------- Stock take -----------------------

    [RelayCommand]
    private async Task StartStockTake()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var items = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new StartStockTakeCommand());
            var units = StockItems.ToDictionary(s => s.Id, s => s.Unit);
            StockTakeLines.Clear();
            foreach (var item in items)
                StockTakeLines.Add(new StockTakeLine(item.ProductId, item.ProductName,
                    units.GetValueOrDefault(item.ProductId, string.Empty), item.ExpectedQty, item.CountedQty));
            StockTakeMessage = null;
            IsStockTakeActive = true;
        }
        catch (Exception ex)
        {
            StockTakeMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void CancelStockTake()
    {
        StockTakeLines.Clear();
        IsStockTakeActive = false;
    }

    [RelayCommand]
    private async Task ApplyStockTake()
    {
        StockTakeMessage = null;
        var counts = StockTakeLines.Select(l => new StockTakeCountInput(l.ProductId, l.CountedQty)).ToList();
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var adjusted = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new ApplyStockTakeCommand(counts, _cashierId));
            StockTakeLines.Clear();
            IsStockTakeActive = false;
            StockTakeMessage = $"Stock take applied: {adjusted} product(s) adjusted";
            await LoadAsync();
        }
        catch (FluentValidation.ValidationException vex)
        {
            StockTakeMessage = vex.Errors.FirstOrDefault()?.ErrorMessage ?? vex.Message;
        }
        catch (Exception ex)
        {
            StockTakeMessage = ex.Message;
        }
    }

    // ----------------------- helpers -----------------------

    /// <summary>Sends through a fresh scope; a refusal or failure goes to <paramref name="showError"/>.</summary>
    private async Task<bool> SendAsync(object request, Action<string> showError)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            await scope.ServiceProvider.GetRequiredService<IMediator>().Send(request);
            return true;
        }
        catch (FluentValidation.ValidationException vex)
        {
            showError(vex.Errors.FirstOrDefault()?.ErrorMessage ?? vex.Message);
        }
        catch (Exception ex)
        {
            showError(ex.Message);
        }
        return false;
    }

    private static string? Blank(string text) => string.IsNullOrWhiteSpace(text) ? null : text;
}
