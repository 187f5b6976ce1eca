using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Products.Queries;
using JalteTia.Application.Restaurant.Commands;
using JalteTia.Application.Restaurant.Queries;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using DeleteTableRequest = JalteTia.Application.Restaurant.Commands.DeleteTableCommand;
using IssueProformaRequest = JalteTia.Application.Proforma.Commands.IssueProformaCommand;
using PrintReceiptRequest = JalteTia.Application.Receipts.Commands.PrintReceiptCommand;
using SetTableStatusRequest = JalteTia.Application.Restaurant.Commands.SetTableStatusCommand;
using UpdateTableRequest = JalteTia.Application.Restaurant.Commands.UpdateTableCommand;

namespace JalteTia.ViewModels.Pages;

/// <summary>A line of the open order; SplitGroup is the part of the bill it was split into.</summary>
public record OrderLineItem(int Id, int ProductId, string ProductName, int Quantity, decimal UnitPrice, int? SplitGroup)
{
    public decimal LineTotal => UnitPrice * Quantity;
}

/// <summary>A part of a split bill (the order lines of one group), paid on its own.</summary>
public record SplitPartItem(int GroupNumber, IReadOnlyList<int> ItemIds, decimal Total);

/// <summary>A line of the split dialog: the order line and the part it goes to.</summary>
public partial class SplitLineViewModel : ObservableObject
{
    public SplitLineViewModel(OrderLineItem line, int group)
    {
        Line = line;
        _group = group;
    }

    public OrderLineItem Line { get; }

    [ObservableProperty] private decimal? _group;
}

/// <summary>
/// Restaurant tables (Pro module "Restaurant" with Restaurant.ModeEnabled): floors and their
/// tables, the open order of the chosen table (items, kitchen tickets, cancel), transfer, merge and
/// split, paying through the fiscalization region, the pro-forma, and the admin of floors and tables.
/// </summary>
public partial class RestaurantTablesPageViewModel
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private string _cashierName = string.Empty;
    private string? _selectedBuyerId;
    private int? _selectedCustomerId;
    private List<int>? _splitPaymentItemIds;
    private int _lastFiscalizedInvoiceId;
    private int? _orderTableId;

    public ObservableCollection<FloorDto> Floors { get; } = new();
    public ObservableCollection<TableDto> Tables { get; } = new();
    public ObservableCollection<ProductDto> Products { get; } = new();
    public ObservableCollection<OrderLineItem> OrderLines { get; } = new();
    public ObservableCollection<SplitPartItem> SplitParts { get; } = new();
    public ObservableCollection<SplitLineViewModel> SplitLines { get; } = new();
    public ObservableCollection<PaymentRowViewModel> PaymentRows { get; } = new();

    [ObservableProperty] private FloorDto? _selectedFloor;
    [ObservableProperty] private TableDto? _selectedTable;
    [ObservableProperty] private TableDto? _targetTable;
    [ObservableProperty] private decimal _orderTotal;
    [ObservableProperty] private string _productSearchText = string.Empty;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private string? _errorMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOrder), nameof(CanFiscalize))]
    [NotifyCanExecuteChangedFor(nameof(FiscalizeCommand))]
    private int? _currentOrderId;

    [ObservableProperty] private bool _isSplitVisible;

    [ObservableProperty] private bool _isPaymentDialogVisible;
    [ObservableProperty] private string? _buyerId;
    [ObservableProperty] private decimal _remainingAmount;
    [ObservableProperty] private decimal _changeAmount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanFiscalize))]
    [NotifyCanExecuteChangedFor(nameof(FiscalizeCommand))]
    private decimal _paymentTotal;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanFiscalize))]
    [NotifyCanExecuteChangedFor(nameof(FiscalizeCommand))]
    private decimal _paidTotal;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanFiscalize))]
    [NotifyCanExecuteChangedFor(nameof(FiscalizeCommand))]
    private bool _isFiscalizing;

    [ObservableProperty] private bool _isPostFiscalVisible;
    [ObservableProperty] private bool _isPostFiscalProforma;
    [ObservableProperty] private string? _postFiscalInvoiceNumber;
    [ObservableProperty] private decimal _postFiscalTotal;
    [ObservableProperty] private decimal _postFiscalChange;
    [ObservableProperty] private bool _postFiscalHasChange;
    [ObservableProperty] private string? _postFiscalJournal;
    [ObservableProperty] private string? _postFiscalQrCode;
    [ObservableProperty] private string? _postFiscalPaymentSummary;
    [ObservableProperty] private string? _receiptStatusMessage;
    [ObservableProperty] private string? _fiscalErrorMessage;
    [ObservableProperty] private bool _isFiscalErrorVisible;

    [ObservableProperty] private string _floorName = string.Empty;
    [ObservableProperty] private string _tableName = string.Empty;
    [ObservableProperty] private decimal? _tableSeats = 4;

    public RestaurantTablesPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        Loaded = LoadAsync();
    }

    /// <summary>The first load (cashier name, products, floors).</summary>
    public Task Loaded { get; }

    /// <summary>The refresh started after a fiscalization or pro-forma (tests wait on it).</summary>
    public Task LastRefresh { get; private set; } = Task.CompletedTask;

    public bool HasOrder => CurrentOrderId is not null;

    /// <summary>An open order and payment rows that cover the bill.</summary>
    public bool CanFiscalize => CurrentOrderId is not null && !IsFiscalizing && PaymentTotal > 0 && PaidTotal >= PaymentTotal;

    private async Task LoadAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            _cashierName = await db.Cashiers.Where(c => c.Id == _cashierId).Select(c => c.Name).FirstOrDefaultAsync()
                ?? string.Empty;
            await SearchProducts();
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>Reloads the floors (keeping the chosen floor and table) and the chosen table's order.</summary>
    private async Task RefreshAsync(int? selectTableId = null)
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var floorId = SelectedFloor?.Id;
        var tableId = selectTableId ?? SelectedTable?.Id;

        var response = await mediator.Send(new GetFloorsQuery());
        Floors.Clear();
        foreach (var floor in response.Floors)
            Floors.Add(floor);
        SelectedFloor = Floors.FirstOrDefault(f => f.Id == floorId) ?? Floors.FirstOrDefault();
        SelectedTable = Floors.SelectMany(f => f.Tables).FirstOrDefault(t => t.Id == tableId);
        await LoadOrderAsync();
    }

    partial void OnSelectedFloorChanged(FloorDto? value)
    {
        Tables.Clear();
        foreach (var table in value?.Tables ?? [])
            Tables.Add(table);
    }

    partial void OnSelectedTableChanged(TableDto? value)
    {
        TableName = value?.Name ?? string.Empty;
        TableSeats = value?.Seats ?? TableSeats;
    }

    partial void OnBuyerIdChanged(string? value) => _selectedBuyerId = value;

    /// <summary>
    /// The open order of the chosen table, or of the table it is merged with.
    /// </summary>
    private async Task LoadOrderAsync()
    {
        OrderLines.Clear();
        SplitParts.Clear();
        OrderTotal = 0;
        CurrentOrderId = null;
        _orderTableId = null;
        if (SelectedTable is null)
            return;

        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        var tableId = SelectedTable.Id;
        var mergedWith = await db.Tables.Where(t => t.Id == tableId).Select(t => t.MergedWithTableId).FirstOrDefaultAsync();
        var order = await db.Orders.Include(o => o.Items)
                        .FirstOrDefaultAsync(o => o.TableId == tableId && o.Status == OrderStatus.Open)
                    ?? await db.Orders.Include(o => o.Items)
                        .FirstOrDefaultAsync(o => o.TableId == mergedWith && o.Status == OrderStatus.Open);
        if (order is null)
            return;

        foreach (var item in order.Items.OrderBy(i => i.Id))
            OrderLines.Add(new OrderLineItem(item.Id, item.ProductId, item.ProductName, item.Quantity, item.UnitPrice, item.SplitBillGroup));
        OrderTotal = OrderLines.Sum(l => l.LineTotal);
        foreach (var part in OrderLines.Where(l => l.SplitGroup is not null).GroupBy(l => l.SplitGroup!.Value).OrderBy(g => g.Key))
            SplitParts.Add(new SplitPartItem(part.Key, part.Select(l => l.Id).ToList(), part.Sum(l => l.LineTotal)));
        _orderTableId = order.TableId;
        CurrentOrderId = order.Id;
    }

    /// <summary>
    /// Sends through a scope's mediator, shows a validator's or handler's refusal, then reloads.
    /// </summary>
    private async Task RunAsync(Func<IMediator, Task> action, int? selectTableId = null)
    {
        ErrorMessage = null;
        StatusMessage = null;
        try
        {
            using (var scope = _serviceProvider.CreateScope())
                await action(scope.ServiceProvider.GetRequiredService<IMediator>());
            await RefreshAsync(selectTableId);
        }
        catch (ValidationException ex)
        {
            ErrorMessage = string.Join(" ", ex.Errors.Select(e => e.ErrorMessage).Distinct());
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    // ── Tables and the order ─────────────────────────────────────────────

    [RelayCommand]
    private async Task SelectTable(TableDto? table)
    {
        if (table is null)
            return;
        SelectedTable = table;
        TargetTable = null;
        ErrorMessage = null;
        await LoadOrderAsync();
    }

    [RelayCommand]
    private async Task SearchProducts()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var products = await mediator.Send(new GetProductsQuery(null,
            string.IsNullOrWhiteSpace(ProductSearchText) ? null : ProductSearchText.Trim()));
        Products.Clear();
        foreach (var product in products)
            Products.Add(product);
    }

    [RelayCommand]
    private Task OpenOrder() => SelectedTable is null || CurrentOrderId is not null
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new OpenTableOrderCommand(SelectedTable.Id, _cashierId)));

    /// <summary>Adds one of the product; the handler sends the kitchen ticket.</summary>
    [RelayCommand]
    private Task AddItem(ProductDto? product) => product is null || CurrentOrderId is not { } orderId
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new AddItemToOrderCommand(orderId, product.Id, 1, _cashierId)));

    /// <summary>One more of the line's product, added as AddItem adds it, so the kitchen gets its ticket.</summary>
    [RelayCommand]
    private Task IncrementLine(OrderLineItem? line) => line is null || CurrentOrderId is not { } orderId
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new AddItemToOrderCommand(orderId, line.ProductId, 1, _cashierId)));

    /// <summary>One less; at zero the handler removes the line.</summary>
    [RelayCommand]
    private Task DecrementLine(OrderLineItem? line) => line is null
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new ChangeOrderItemQuantityCommand(line.Id, line.Quantity - 1)));

    [RelayCommand]
    private Task RemoveLine(OrderLineItem? line) => line is null
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new RemoveOrderItemCommand { OrderItemId = line.Id }));

    [RelayCommand]
    private Task CancelOrder() => CurrentOrderId is not { } orderId
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new CancelTableOrderCommand(orderId)));

    /// <summary>Moves the open order to the target table, which then becomes the chosen one.</summary>
    [RelayCommand]
    private Task Transfer() => SelectedTable is null || TargetTable is null
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new TransferTableCommand(SelectedTable.Id, TargetTable.Id)), TargetTable.Id);

    /// <summary>Merges the target table into the chosen table's order.</summary>
    [RelayCommand]
    private Task Merge() => SelectedTable is null || TargetTable is null
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new MergeTablesCommand(SelectedTable.Id, TargetTable.Id)));

    /// <summary>Unmerges the table holding the order (the handler frees its partner).</summary>
    [RelayCommand]
    private Task Unmerge() => SelectedTable is null
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new UnmergeTablesCommand(_orderTableId ?? SelectedTable.Id)));

    [RelayCommand]
    private Task SetTableStatus(TableStatus target) => SelectedTable is null
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new SetTableStatusRequest { TableId = SelectedTable.Id, Target = target, CashierId = _cashierId }));

    // ── Split bill ───────────────────────────────────────────────────────

    [RelayCommand]
    private void ShowSplit()
    {
        if (OrderLines.Count == 0)
            return;
        SplitLines.Clear();
        foreach (var line in OrderLines)
            SplitLines.Add(new SplitLineViewModel(line, line.SplitGroup ?? 1));
        IsSplitVisible = true;
    }

    [RelayCommand]
    private void CancelSplit() => IsSplitVisible = false;

    /// <summary>Sends the parts (product → part number); each part can then be paid on its own.</summary>
    [RelayCommand]
    private Task ConfirmSplit()
    {
        if (CurrentOrderId is not { } orderId)
            return Task.CompletedTask;
        var groups = SplitLines.Select(l => new SplitGroupDto(l.Line.ProductId, (int)(l.Group ?? 1))).ToList();
        IsSplitVisible = false;
        return RunAsync(async m =>
        {
            var result = await m.Send(new SplitBillCommand(orderId, _cashierId, _cashierName, groups));
            StatusMessage = $"Bill split into {result.SaleIds.Count} parts.";
        });
    }

    // ── Payment ──────────────────────────────────────────────────────────

    /// <summary>Pays the whole order.</summary>
    [RelayCommand]
    private Task ShowPayment() => OpenPaymentAsync(OrderLines.ToList(), null);

    /// <summary>Pays one part of a split bill.</summary>
    [RelayCommand]
    private Task PaySplitPart(SplitPartItem? part) => part is null
        ? Task.CompletedTask
        : OpenPaymentAsync(OrderLines.Where(l => part.ItemIds.Contains(l.Id)).ToList(), part.ItemIds.ToList());

    /// <summary>
    /// Puts the lines to pay into the cart that FiscalizeSaleCommand fiscalizes (a sale in progress
    /// on the POS screen is parked first), at the order's prices, and opens the payment rows.
    /// </summary>
    private async Task OpenPaymentAsync(List<OrderLineItem> lines, List<int>? itemIds)
    {
        if (CurrentOrderId is null || lines.Count == 0)
            return;
        ErrorMessage = null;
        try
        {
            var cart = _serviceProvider.GetRequiredService<ICartService>();
            if (cart.CurrentCart.Items.Count > 0)
                await cart.ParkCartAsync();
            cart.NewCart(_cashierId);
            using (var scope = _serviceProvider.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
                foreach (var line in lines)
                {
                    var product = await db.Products.AsNoTracking().FirstAsync(p => p.Id == line.ProductId);
                    product.Name = line.ProductName;
                    product.UnitPrice = line.UnitPrice;
                    cart.AddItem(product, line.Quantity);
                }
            }

            _splitPaymentItemIds = itemIds;
            PaymentTotal = cart.CurrentCart.Total;
            foreach (var row in PaymentRows)
                row.PropertyChanged -= OnPaymentRowChanged;
            PaymentRows.Clear();
            AddRow(new PaymentRowViewModel(PaymentRowViewModel.Methods[0], PaymentTotal, isRemovable: false));
            IsPostFiscalVisible = false;
            IsPaymentDialogVisible = true;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void SelectPrimaryMethod(PaymentMethodOption? method)
    {
        if (method is not null && PaymentRows.Count > 0)
            PaymentRows[0].SelectedMethod = method;
    }

    [RelayCommand]
    private void AddPaymentRow() =>
        AddRow(new PaymentRowViewModel(PaymentRowViewModel.Methods[1], RemainingAmount, isRemovable: true));

    [RelayCommand]
    private void RemovePaymentRow(PaymentRowViewModel? row)
    {
        if (row is null || !row.IsRemovable)
            return;
        row.PropertyChanged -= OnPaymentRowChanged;
        PaymentRows.Remove(row);
        UpdatePaymentTotals();
    }

    [RelayCommand]
    private void CancelPayment()
    {
        IsPaymentDialogVisible = false;
        _splitPaymentItemIds = null;
        _serviceProvider.GetRequiredService<ICartService>().ClearCart();
    }

    private void AddRow(PaymentRowViewModel row)
    {
        row.PropertyChanged += OnPaymentRowChanged;
        PaymentRows.Add(row);
        UpdatePaymentTotals();
    }

    private void OnPaymentRowChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => UpdatePaymentTotals();

    private void UpdatePaymentTotals()
    {
        PaidTotal = PaymentRows.Sum(r => r.Amount ?? 0m);
        RemainingAmount = Math.Max(0m, PaymentTotal - PaidTotal);
        ChangeAmount = Math.Max(0m, PaidTotal - PaymentTotal);
    }

    private void ClearCustomerState()
    {
        BuyerId = null;
        _selectedBuyerId = null;
        _selectedCustomerId = null;
    }

    /// <summary>After a fiscalization (or pro-forma) the tables and the order are reloaded.</summary>
    partial void OnIsPostFiscalVisibleChanged(bool value)
    {
        if (value)
            LastRefresh = RunAsync(_ => Task.CompletedTask);
    }

    [RelayCommand]
    private void ClosePostFiscal() => IsPostFiscalVisible = false;

    [RelayCommand]
    private void DismissFiscalError() => IsFiscalErrorVisible = false;

    [RelayCommand]
    private async Task PrintReceipt()
    {
        if (_lastFiscalizedInvoiceId == 0)
            return;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var result = await mediator.Send(new PrintReceiptRequest(_lastFiscalizedInvoiceId, ReceiptOutputType.Thermal));
            ReceiptStatusMessage = result.Success ? "Receipt printed." : result.ErrorMessage;
        }
        catch (Exception ex)
        {
            ReceiptStatusMessage = ex.Message;
        }
    }

    /// <summary>Signs a pro-forma of the open order and shows it in the post-fiscal panel.</summary>
    [RelayCommand]
    private Task IssueProforma() => CurrentOrderId is not { } orderId
        ? Task.CompletedTask
        : RunAsync(async m =>
        {
            var result = await m.Send(new IssueProformaRequest(orderId, _cashierId));
            IsPostFiscalProforma = true;
            PostFiscalInvoiceNumber = result.InvoiceNumber;
            PostFiscalTotal = result.TotalAmount;
            PostFiscalChange = 0;
            PostFiscalHasChange = false;
            PostFiscalJournal = result.Journal;
            PostFiscalQrCode = result.VerificationQRCode;
            PostFiscalPaymentSummary = result.FooterText;
            ReceiptStatusMessage = null;
            IsPostFiscalVisible = true;
        });

    // ── Floors and tables admin ──────────────────────────────────────────

    [RelayCommand]
    private Task AddFloor() => RunAsync(async m =>
    {
        var created = await m.Send(new CreateFloorCommand(FloorName.Trim(), Floors.Count));
        SelectedFloor = new FloorDto(created.Id, FloorName, Floors.Count, []);
        FloorName = string.Empty;
    });

    [RelayCommand]
    private Task RenameFloor() => SelectedFloor is null
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new UpdateFloorCommand(SelectedFloor.Id, FloorName.Trim(), SelectedFloor.SortOrder)));

    /// <summary>Adds a table to the chosen floor, placed in the next free slot of a six-wide grid.</summary>
    [RelayCommand]
    private Task AddTable()
    {
        var slot = Tables.Count;
        return RunAsync(async m =>
        {
            var created = await m.Send(new CreateTableCommand(TableName.Trim(), SelectedFloor?.Id ?? 0,
                (int)(TableSeats ?? 0), TableShape.Rectangle, 20 + slot % 6 * 120, 20 + slot / 6 * 100, 100, 80));
            StatusMessage = $"Table {TableName.Trim()} added.";
            SelectedTable = new TableDto(created.Id, TableName, 0, "", 0, 0, 0, 0, "available", null, null, null, null);
        });
    }

    [RelayCommand]
    private Task UpdateTable() => SelectedTable is not { } table
        ? Task.CompletedTask
        : RunAsync(m => m.Send(new UpdateTableRequest(table.Id, TableName.Trim(), (int)(TableSeats ?? 0),
            Enum.TryParse<TableShape>(table.Shape, out var shape) ? shape : TableShape.Rectangle,
            table.PositionX, table.PositionY, table.Width, table.Height)));

    [RelayCommand]
    private Task DeleteTable() => SelectedTable is not { } table
        ? Task.CompletedTask
        : RunAsync(async m =>
        {
            await m.Send(new DeleteTableRequest(table.Id));
            SelectedTable = null;
        });
}
