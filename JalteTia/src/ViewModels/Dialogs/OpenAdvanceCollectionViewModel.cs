/*
 * Builds an advance collection from an optional customer link, free-text line items and payments,
 * then sends it as one MediatR command. Changes to the item and payment collections recompute the
 * totals and re-evaluate whether Submit may run. Submit is enabled only when there is at least one
 * line and the payments match the items total to within 0.01. Each mediator call resolves
 * IMediator from a new DI scope, which is disposed when the call ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Advance.Commands;
using JalteTia.Application.Advance.Models;
using JalteTia.Application.Customers.Queries;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

public partial class OpenAdvanceCollectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// When false, Submit sends no customer id even if CustomerId still holds a value.
    /// </summary>
    [ObservableProperty] private bool _linkToCustomer;
    [ObservableProperty] private int? _customerId;
    [ObservableProperty] private string? _customerDisplayName;
    [ObservableProperty] private string _customerSearch = string.Empty;
    public ObservableCollection<CustomerSearchResult> CustomerResults { get; } = new();

    [ObservableProperty] private string _lineName = string.Empty;
    [ObservableProperty] private string _lineQuantity = "1";
    [ObservableProperty] private string _lineUnitPrice = string.Empty;
    [ObservableProperty] private string _lineTaxLabel = "A";
    public ObservableCollection<AdvanceLineItem> Items { get; } = new();

    public Array PaymentTypes { get; } = Enum.GetValues(typeof(Domain.Enums.PaymentType));
    [ObservableProperty] private Domain.Enums.PaymentType _paymentType;
    [ObservableProperty] private string _paymentAmount = string.Empty;
    public ObservableCollection<PaymentRow> Payments { get; } = new();

    /// <summary>
    /// Example: lines of 2 × 5.00 and 1 × 3.50 give 13.50.
    /// </summary>
    public decimal ItemsTotal => Items.Sum(i => i.Quantity * i.UnitPrice);
    public decimal PaymentsTotal => Payments.Sum(p => p.Amount);
    /// <summary>
    /// An empty item list blocks submission even when both totals are zero. The check uses the
    /// absolute difference, so overpaying blocks it as well as underpaying.
    /// </summary>
    public bool CanSubmit => Items.Count > 0 && Math.Abs(ItemsTotal - PaymentsTotal) < 0.01m;
    [ObservableProperty] private string? _errorMessage;

    public int CashierId { get; }

    public OpenAdvanceCollectionViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        CashierId = cashierId;
        // The totals are computed properties, so nothing else raises their change notifications.
        // Without these handlers the UI would show stale sums and SubmitCommand would stay
        // disabled.
        Items.CollectionChanged += OnItemsChanged;
        Payments.CollectionChanged += OnPaymentsChanged;
    }

    private void OnItemsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(ItemsTotal));
        OnPropertyChanged(nameof(CanSubmit));
        SubmitCommand.NotifyCanExecuteChanged();
    }

    private void OnPaymentsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(PaymentsTotal));
        OnPropertyChanged(nameof(CanSubmit));
        SubmitCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private async Task SearchCustomer()
    {
        // Results are cleared before the blank check, so an empty search also empties the list.
        CustomerResults.Clear();
        if (string.IsNullOrWhiteSpace(CustomerSearch)) return;

        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var results = await mediator.Send(new SearchCustomerForSaleQuery(CustomerSearch));
        foreach (var r in results) CustomerResults.Add(r);
    }

    [RelayCommand]
    private void PickCustomer(CustomerSearchResult? customer)
    {
        if (customer == null) return;
        CustomerId = customer.Id;
        // When a tax id is present it is appended in parentheses, as in "Name (123)".
        CustomerDisplayName = customer.Name + (customer.TaxId == null ? "" : $" ({customer.TaxId})");
        LinkToCustomer = true;
        CustomerResults.Clear();
    }

    [RelayCommand]
    private void ClearCustomer()
    {
        CustomerId = null;
        CustomerDisplayName = null;
        LinkToCustomer = false;
    }

    [RelayCommand]
    private void AddFreeTextLine()
    {
        // Each check short-circuits, so price is parsed only after name and quantity pass.
        if (string.IsNullOrWhiteSpace(LineName) ||
            !TryParseDecimal(LineQuantity, out var qty) || qty <= 0 ||
            !TryParseDecimal(LineUnitPrice, out var price) || price <= 0)
        {
            ErrorMessage = "Enter name, quantity and unit price (positive numbers)";
            return;
        }

        Items.Add(new AdvanceLineItem(null, LineName.Trim(), qty, price, LineTaxLabel));
        // The tax label is not reset, so the next line keeps the label last chosen.
        LineName = string.Empty;
        LineQuantity = "1";
        LineUnitPrice = string.Empty;
        ErrorMessage = null;
    }

    /// <summary>
    /// Commas become dots, so "2,5" parses as 2.5. A value with a thousands separator, such as
    /// "1,234.50", becomes "1.234.50" and fails to parse.
    /// </summary>
    private static bool TryParseDecimal(string input, out decimal value)
    {
        value = default;
        if (string.IsNullOrWhiteSpace(input)) return false;
        return decimal.TryParse(
            input.Trim().Replace(',', '.'),
            NumberStyles.Any,
            CultureInfo.InvariantCulture,
            out value);
    }

    [RelayCommand]
    private void RemoveLine(AdvanceLineItem? line)
    {
        if (line == null) return;
        Items.Remove(line);
    }

    [RelayCommand]
    private void AddPayment()
    {
        if (!TryParseDecimal(PaymentAmount, out var amount) || amount <= 0)
        {
            ErrorMessage = "Enter a positive payment amount";
            return;
        }
        // The selected payment type is kept and only the amount is cleared, which makes it quick
        // to enter several payments of one type.
        Payments.Add(new PaymentRow(PaymentType, amount));
        PaymentAmount = string.Empty;
        ErrorMessage = null;
    }

    [RelayCommand]
    private void RemovePayment(PaymentRow? row)
    {
        if (row == null) return;
        Payments.Remove(row);
    }

    /// <summary>
    /// The generated command queries CanSubmit only when NotifyCanExecuteChanged is raised, and
    /// only the collection handlers raise it.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSubmit))]
    public async Task<OpenAdvanceCollectionResponse?> Submit()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            // Items and Payments are snapshotted with ToList, so later edits in the dialog do not
            // affect the sent command.
            return await mediator.Send(new OpenAdvanceCollectionCommand(
                LinkToCustomer ? CustomerId : null,
                Items.ToList(),
                Payments.ToList(),
                CashierId));
        }
        catch (Exception ex)
        {
            // A failure is shown through ErrorMessage and returns null, so callers must treat null
            // as "not opened".
            ErrorMessage = ex.Message;
            return null;
        }
    }
}
