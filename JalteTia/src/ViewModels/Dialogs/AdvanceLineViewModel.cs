using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Advance.Commands;
using JalteTia.Application.Advance.Models;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>
/// Backs the Advance mode dialog: the cashier keys FREE-TEXT line items or opens a
/// refund by anchor invoice number, keys the settlement payments, then submits a
/// sale or a refund.
///
/// On success the submit commands return the result model; on failure they set
/// ErrorMessage and return null. It uses IServiceProvider only at command execution
/// (fresh scope for MediatR — never captured).
/// </summary>
public partial class AdvanceLineViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    [ObservableProperty] private string _anchorInvoiceNumber = string.Empty;

    [ObservableProperty] private bool _isRefund;

    [ObservableProperty] private string _lineName = string.Empty;
    [ObservableProperty] private string _lineQuantity = "1";

    [ObservableProperty] private string _lineUnitPrice = string.Empty;

    [ObservableProperty] private string _lineTaxLabel = "A";
    [ObservableProperty] private string _paymentAmount = string.Empty;
    [ObservableProperty] private PaymentType _paymentType;
    [ObservableProperty] private string? _errorMessage;

    public AdvanceLineViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        CashierId = cashierId;

        Items.CollectionChanged += OnMutated;
        Payments.CollectionChanged += OnMutated;
    }

    public Array PaymentTypes { get; } = Enum.GetValues<PaymentType>();

    public ObservableCollection<AdvanceLineItem> Items { get; } = new();

    public ObservableCollection<PaymentRow> Payments { get; } = new();

    /// <summary>Fixed at construction; never mutated — no change event needed.</summary>
    public int CashierId { get; }

    /// <summary>Computed on read; change is notified on every Items/Payments mutation.</summary>
    public decimal ItemsTotal => Items.Sum(i => i.Quantity * i.UnitPrice);

    public decimal PaymentsTotal => Payments.Sum(p => p.Amount);

    /// <summary>
    /// The difference must be under one cent, so items of 10.00 against payments of 9.995 can be
    /// submitted. At least one item is required, so an empty sale with zero payments never
    /// qualifies.
    /// </summary>
    public bool CanSubmit =>
        Items.Count > 0 && Math.Abs(ItemsTotal - PaymentsTotal) < 0.01m;

    /// <summary>
    /// Only Add and Remove on the collections reach here. Without these calls, the totals and the
    /// submit buttons' enabled state would go stale.
    /// </summary>
    private void OnMutated(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(ItemsTotal));
        OnPropertyChanged(nameof(PaymentsTotal));
        OnPropertyChanged(nameof(CanSubmit));
        ((IRelayCommand)SubmitSaleCommand).NotifyCanExecuteChanged();
        ((IRelayCommand)SubmitRefundCommand).NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void AddFreeTextLine()
    {
        // Rejects zero and negative values, which keeps ItemsTotal positive whenever Items is
        // non-empty.
        if (string.IsNullOrWhiteSpace(LineName)
            || !TryParseDecimal(LineQuantity, out var qty) || qty <= 0
            || !TryParseDecimal(LineUnitPrice, out var price) || price <= 0)
        {
            ErrorMessage = "Enter name, quantity and unit price (positive numbers)";
            return;
        }

        Items.Add(new AdvanceLineItem(null, LineName.Trim(), qty, price, LineTaxLabel));
        LineName = string.Empty;
        // Back to the initial default of one unit. The tax label is left unchanged for the next
        // line.
        LineQuantity = "1";
        LineUnitPrice = string.Empty;
        // An earlier error stays on screen until an add succeeds.
        ErrorMessage = null;
    }

    [RelayCommand]
    private void RemoveLine(AdvanceLineItem? line)
    {
        if (line is null) return;
        Items.Remove(line);
    }

    [RelayCommand]
    private void AddPayment()
    {
        if (!TryParseDecimal(PaymentAmount, out var amount) || amount <= 0)
        {
            // Zero and negative amounts are refused, so PaymentsTotal can only grow through
            // AddPayment.
            ErrorMessage = "Enter a positive payment amount";
            return;
        }

        Payments.Add(new PaymentRow(PaymentType, amount));
        PaymentAmount = string.Empty;
        ErrorMessage = null;
    }

    // Locale-robust parse: the UI keys decimal quantities/prices/amounts with either a
    // ',' or a '.' separator, and InvariantCulture only accepts '.'. Normalise ','→'.'
    // then parse with NumberStyles.Any.
    private static bool TryParseDecimal(string input, out decimal value)
    {
        value = 0m;
        if (string.IsNullOrWhiteSpace(input)) return false;
        // Commas become dots, so "2,5" parses as 2.5. Input using both separators, such as
        // "1.234,50", becomes "1.234.50" and fails. NumberStyles.Any also admits signs and
        // parentheses, so callers must still reject values of zero or below.
        return decimal.TryParse(input.Trim().Replace(',', '.'), NumberStyles.Any,
                   CultureInfo.InvariantCulture, out value);
    }

    [RelayCommand]
    private void RemovePayment(PaymentRow? row)
    {
        if (row is null) return;
        Payments.Remove(row);
    }

    /// <summary>Submits the sale under a FRESH scope. On success returns the
    /// result; on failure sets ErrorMessage and returns null so the dialog stays open.</summary>
    [RelayCommand(CanExecute = nameof(CanSubmit))]
    public async Task<AddAdvanceSaleResponse?> SubmitSale()
    {
        try
        {
            // The scope lives until the method returns, so it outlives the awaited Send.
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            // ToList snapshots both collections, so edits made while the await runs do not change
            // the command being sent.
            var response = await mediator.Send(new AddAdvanceSaleCommand(
                AnchorInvoiceNumber,
                Items.ToList(),
                Payments.ToList(),
                CashierId));

            return response;
        }
        catch (Exception ex) // handler's business error propagates from Mediator.Send
        {
            // Items and payments are kept, so the cashier can correct the problem and resubmit.
            ErrorMessage = ex.Message;
            return null;
        }
    }

    /// <summary>Submits the refund under a FRESH scope. On success returns the
    /// result; on failure sets ErrorMessage and returns null so the dialog stays open.</summary>
    [RelayCommand(CanExecute = nameof(CanSubmit))]
    public async Task<AddAdvanceRefundResponse?> SubmitRefund()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var response = await mediator.Send(new AddAdvanceRefundCommand(
                AnchorInvoiceNumber,
                Items.ToList(),
                Payments.ToList(),
                CashierId));

            return response;
        }
        catch (Exception ex) // handler's business error propagates from Mediator.Send
        {
            ErrorMessage = ex.Message;
            return null;
        }
    }
}
