/*
 * Holds the final-invoice step of an advance collection, where the cashier adds line items and
 * payments while derived totals and the Submit command's enabled state track them. ItemsTotal
 * minus NetAdvances gives Residual. Submit is allowed only when items exist, Residual is not
 * negative, and the payments match Residual to within 0.01. Both collections and NetAdvances raise
 * change notifications for the derived values. Submit sends one FinalizeAdvanceCollectionCommand
 * through MediatR in a fresh DI scope.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Advance.Commands;
using JalteTia.Application.Advance.Models;
using JalteTia.Domain.Enums;

using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>
/// Step 2 of a hotel advance collection — the final invoice. Builds the item list and records
/// the payment(s) for the active advance's stay.
/// </summary>
public partial class FinalizeAdvanceViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    public FinalizeAdvanceViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        CashierId = cashierId;

        // Any add or remove in either collection re-raises the derived totals and re-checks
        // whether Submit may run.
        FinalItems.CollectionChanged += OnMutated;
        Payments.CollectionChanged += OnMutated;
    }

    public int CashierId { get; }

    [ObservableProperty] private string _anchorInvoiceNumber = string.Empty;
    [ObservableProperty] private decimal _advanceSales;
    [ObservableProperty] private decimal _advanceRefunds;
    /// <summary>
    /// Subtracted from ItemsTotal to get Residual, and setting it runs OnNetAdvancesChanged.
    /// </summary>
    [ObservableProperty] private decimal _netAdvances;

    /// <summary>The items of the final invoice added by the cashier.</summary>
    public ObservableCollection<AdvanceLineItem> FinalItems { get; } = new();

    // New-item row inputs.
    [ObservableProperty] private string _lineName = string.Empty;
    [ObservableProperty] private string _lineQuantity = "1";
    [ObservableProperty] private string _lineUnitPrice = string.Empty;
    [ObservableProperty] private string _lineTaxLabel = "A";

    /// <summary>The payments on the final invoice, totalling the residual.</summary>
    public ObservableCollection<PaymentRow> Payments { get; } = new();

    /// <summary>All payment types, for the per-payment type selector.</summary>
    public Array PaymentTypes { get; } = Enum.GetValues<PaymentType>();

    [ObservableProperty] private PaymentType _paymentType;
    [ObservableProperty] private string _paymentAmount = string.Empty;

    [ObservableProperty] private string? _errorMessage;

    /// <summary>The final invoice total = the sum of the item totals (VAT-inclusive unit × qty).</summary>
    public decimal ItemsTotal => FinalItems.Sum(i => i.Quantity * i.UnitPrice);

    /// <summary>The Residual Due — what the final payment(s) must total.</summary>
    public decimal Residual => ItemsTotal - NetAdvances;

    /// <summary>True when the advances exceed the residual — the hotel owes money back.</summary>
    public bool IsOverpaid => Residual < 0m;

    /// <summary>
    /// Example: items 2 × 50 = 100 with NetAdvances 30 leave Residual 70, so payments of 40 and 30
    /// enable Submit; NetAdvances 120 gives Residual -20, IsOverpaid is true, and Submit stays
    /// disabled.
    /// </summary>
    public bool CanSubmit
        => FinalItems.Count > 0
            && Residual >= 0m
            && Math.Abs(Payments.Sum(p => p.Amount) - Residual) < 0.01m;

    [RelayCommand]
    private void AddFinalItem()
    {
        // Rejects a blank name, or any quantity or price that fails to parse or is zero or below.
        if (string.IsNullOrWhiteSpace(LineName)
            || !TryParseDecimal(LineQuantity, out var qty) || qty <= 0
            || !TryParseDecimal(LineUnitPrice, out var price) || price <= 0)
        {
            ErrorMessage = "Enter name, quantity and unit price (positive numbers)";
            return;
        }

        FinalItems.Add(new AdvanceLineItem(null, LineName.Trim(), qty, price, LineTaxLabel));
        // Resets the inputs for the next line, with quantity back to "1"; the tax label is kept
        // for the next item.
        LineName = string.Empty;
        LineQuantity = "1";
        LineUnitPrice = string.Empty;
        ErrorMessage = null;
    }

    [RelayCommand]
    private void RemoveItem(AdvanceLineItem? item)
    {
        if (item is null) return;
        FinalItems.Remove(item);
    }

    [RelayCommand]
    private void AddPayment()
    {
        if (!TryParseDecimal(PaymentAmount, out var amount) || amount <= 0)
        {
            ErrorMessage = "Enter a positive payment amount";
            return;
        }

        // Uses the currently selected type; the amount field is cleared but the type selection
        // stays.
        Payments.Add(new PaymentRow(PaymentType, amount));
        PaymentAmount = string.Empty;
        ErrorMessage = null;
    }

    private static bool TryParseDecimal(string? input, out decimal value)
    {
        value = 0m;
        if (string.IsNullOrWhiteSpace(input)) return false;
        // Turns a comma into a dot and parses with the invariant culture, so "12,5" and "12.5"
        // both yield 12.5.
        return decimal.TryParse(input.Trim().Replace(',', '.'),
            System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.InvariantCulture,
            out value);
    }

    [RelayCommand]
    private void RemovePayment(PaymentRow? row)
    {
        if (row is null) return;
        Payments.Remove(row);
    }

    /// <summary>
    /// The generated SubmitCommand is enabled only while CanSubmit holds, and is re-evaluated
    /// through NotifyCanExecuteChanged in OnMutated and OnNetAdvancesChanged.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSubmit))]
    public async Task<FinalizeAdvanceCollectionResponse?> Submit()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            // Items and payments are passed as new lists taken at send time.
            return await mediator.Send(new FinalizeAdvanceCollectionCommand(
                AnchorInvoiceNumber,
                FinalItems.ToList(),
                Payments.ToList(),
                CashierId));
        }
        catch (Exception ex)
        {
            // A null result signals failure to the caller, and the exception text is shown as the
            // error.
            ErrorMessage = ex.Message;
            return null;
        }
    }

    private void OnMutated(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // ItemsTotal, Residual, IsOverpaid and CanSubmit are computed properties, so bindings
        // learn of changes only through these explicit notifications.
        OnPropertyChanged(nameof(ItemsTotal));
        OnPropertyChanged(nameof(Residual));
        OnPropertyChanged(nameof(IsOverpaid));
        OnPropertyChanged(nameof(CanSubmit));
        SubmitCommand.NotifyCanExecuteChanged();
    }

    partial void OnNetAdvancesChanged(decimal value)
    {
        // ItemsTotal is not raised here because it depends only on the items.
        OnPropertyChanged(nameof(Residual));
        OnPropertyChanged(nameof(IsOverpaid));
        OnPropertyChanged(nameof(CanSubmit));
        SubmitCommand.NotifyCanExecuteChanged();
    }
}
