using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Fiscalization.Commands;
using JalteTia.Application.Fiscalization.Queries;
using JalteTia.Application.Receipts.Commands;
using JalteTia.Domain.Enums;
using JalteTia.Views.Dialogs;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>A choice of the type filter; null parts filter nothing.</summary>
public record InvoiceTypeFilter(string Label, InvoiceType? InvoiceType, TransactionType? TransactionType)
{
    public override string ToString() => Label;
}

/// <summary>
/// Fiscal invoices, newest first, filtered by type and number and paged; the detail of one invoice
/// with refund, cancel, fiscal copy, reprint and its receipt (PDF / email) in the receipt dialog.
/// </summary>
public partial class InvoiceHistoryPageViewModel : ObservableObject
{
    private const int PageSize = 20;

    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;

    public ObservableCollection<InvoiceListDto> Invoices { get; } = new();
    public ObservableCollection<InvoiceItemDto> DetailItems { get; } = new();

    public IReadOnlyList<InvoiceTypeFilter> TypeFilters { get; } =
    [
        new("All", null, null),
        new("Sales", InvoiceType.Normal, TransactionType.Sale),
        new("Refunds", null, TransactionType.Refund),
        new("Copies", InvoiceType.Copy, null),
    ];

    public IReadOnlyList<PaymentType> RefundPaymentTypes { get; } = [PaymentType.Cash, PaymentType.Card];

    [ObservableProperty] private string _searchTerm = string.Empty;
    [ObservableProperty] private InvoiceTypeFilter _selectedTypeFilter;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private string? _errorMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoPrevious), nameof(CanGoNext), nameof(PageText))]
    private int _currentPage = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext), nameof(PageText))]
    private int _totalPages = 1;

    [ObservableProperty] private int _totalCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanRefundOrCancel))]
    [NotifyCanExecuteChangedFor(nameof(ShowRefundCommand), nameof(CancelInvoiceCommand))]
    private InvoiceDetailDto? _selectedInvoice;
    [ObservableProperty] private bool _isDetailVisible;

    [ObservableProperty] private bool _isRefundVisible;
    [ObservableProperty] private PaymentType _refundPaymentType = PaymentType.Cash;
    [ObservableProperty] private decimal? _refundAmount;

    /// <summary>The last receipt shown (or, without a window, that would be shown).</summary>
    [ObservableProperty] private ReceiptDialogModel? _lastReceipt;

    /// <summary>Refund and cancel are offered only on issued sale documents.</summary>
    public bool CanRefundOrCancel => SelectedInvoice is { Status: InvoiceStatus.Issued, TransactionType: TransactionType.Sale };

    public bool CanGoPrevious => CurrentPage > 1;
    public bool CanGoNext => CurrentPage < TotalPages;
    public string PageText => $"Page {CurrentPage} of {TotalPages}";

    public InvoiceHistoryPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        _selectedTypeFilter = TypeFilters[0];
        Initialization = LoadAsync();
    }

    /// <summary>The first load, started by the constructor (the shell only constructs pages).</summary>
    public Task Initialization { get; }

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var response = await mediator.Send(new GetInvoicesQuery(
                PageNumber: CurrentPage,
                PageSize: PageSize,
                InvoiceType: SelectedTypeFilter.InvoiceType,
                TransactionType: SelectedTypeFilter.TransactionType,
                SearchTerm: string.IsNullOrWhiteSpace(SearchTerm) ? null : SearchTerm));

            Invoices.Clear();
            foreach (var invoice in response.Invoices) Invoices.Add(invoice);
            TotalCount = response.TotalCount;
            TotalPages = Math.Max(1, (response.TotalCount + PageSize - 1) / PageSize);
            ErrorMessage = null;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task ApplyFilters()
    {
        StatusMessage = null;
        CurrentPage = 1;
        await LoadAsync();
    }

    [RelayCommand]
    private async Task ClearFilters()
    {
        SearchTerm = string.Empty;
        SelectedTypeFilter = TypeFilters[0];
        CurrentPage = 1;
        await LoadAsync();
    }

    [RelayCommand]
    private async Task PreviousPage()
    {
        if (!CanGoPrevious) return;
        CurrentPage--;
        await LoadAsync();
    }

    [RelayCommand]
    private async Task NextPage()
    {
        if (!CanGoNext) return;
        CurrentPage++;
        await LoadAsync();
    }

    [RelayCommand]
    private async Task ViewDetail(InvoiceListDto? invoice)
    {
        if (invoice is null) return;
        await OpenDetailAsync(invoice.Id);
    }

    private async Task OpenDetailAsync(int invoiceId)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var detail = await mediator.Send(new GetInvoiceDetailQuery(invoiceId));
            SelectedInvoice = detail;
            DetailItems.Clear();
            foreach (var item in detail?.Items ?? []) DetailItems.Add(item);
            IsDetailVisible = detail is not null;
            IsRefundVisible = false;
            ErrorMessage = detail is null ? "Invoice not found" : null;
            StatusMessage = null;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void CloseDetail()
    {
        IsDetailVisible = false;
        IsRefundVisible = false;
        SelectedInvoice = null;
        DetailItems.Clear();
    }

    [RelayCommand(CanExecute = nameof(CanRefundOrCancel))]
    private void ShowRefund()
    {
        if (SelectedInvoice is null) return;
        RefundPaymentType = SelectedInvoice.Payments.FirstOrDefault()?.PaymentType ?? PaymentType.Cash;
        RefundAmount = SelectedInvoice.TotalAmount;
        ErrorMessage = null;
        IsRefundVisible = true;
    }

    [RelayCommand]
    private void CancelRefund() => IsRefundVisible = false;

    [RelayCommand]
    private Task ConfirmRefund() => RunAsync(async (mediator, invoice, cashierName) =>
    {
        var result = await mediator.Send(new RefundInvoiceCommand(invoice.InvoiceNumber, _cashierId, cashierName,
            [new PaymentEntry(RefundPaymentType, RefundAmount ?? 0m)]));
        if (!result.IsSuccess) return result.ErrorMessage ?? "Refund failed";
        IsRefundVisible = false;
        return await ShowResultAsync("Refund", result.InvoiceNumber!, result.RefundAmount, result.Journal,
            result.VerificationQrCode, null);
    });

    [RelayCommand(CanExecute = nameof(CanRefundOrCancel))]
    private Task CancelInvoice() => RunAsync(async (mediator, invoice, cashierName) =>
    {
        var result = await mediator.Send(new CancelInvoiceCommand(invoice.InvoiceNumber, _cashierId, cashierName));
        if (!result.Success) return result.ErrorMessage ?? "Cancellation failed";
        return await ShowResultAsync("Cancellation", result.InvoiceNumber!, invoice.TotalAmount, result.Journal,
            null, null);
    });

    [RelayCommand]
    private Task FiscalCopy() => RunAsync(async (mediator, invoice, cashierName) =>
    {
        var result = await mediator.Send(new CreateFiscalCopyCommand(invoice.InvoiceNumber, _cashierId, cashierName));
        if (!result.Success) return result.ErrorMessage ?? "Fiscal copy failed";
        return await ShowResultAsync("Fiscal copy", result.InvoiceNumber!, result.TotalAmount, result.JournalRtf,
            result.QrCodeBase64, result.FiscalInvoiceId);
    });

    [RelayCommand]
    private Task Reprint() => RunAsync(async (mediator, invoice, _) =>
    {
        var result = await mediator.Send(new ReprintReceiptCommand(invoice.Id));
        if (!result.Success) return result.ErrorMessage ?? "Reprint failed";
        StatusMessage = "Sent to printer";
        return null;
    });

    /// <summary>The invoice's receipt in the receipt dialog, whose actions print, save PDFs and email.</summary>
    [RelayCommand]
    private async Task ShowReceipt()
    {
        if (SelectedInvoice is not { } invoice) return;
        LastReceipt = new ReceiptDialogModel(invoice.TransactionType == TransactionType.Refund ? "Refund" : "Receipt",
            invoice.InvoiceNumber, invoice.TotalAmount, invoice.Journal ?? string.Empty, invoice.QRCodeBase64 ?? string.Empty,
            invoice.Id);
        await ShowReceiptDialogAsync(LastReceipt);
    }

    /// <summary>
    /// Sends one request about the selected invoice; the step returns an error text or null. Shows
    /// a validation failure's messages.
    /// </summary>
    private async Task RunAsync(Func<IMediator, InvoiceDetailDto, string, Task<string?>> step)
    {
        if (SelectedInvoice is not { } invoice) return;
        IsBusy = true;
        ErrorMessage = null;
        StatusMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            var cashierName = await db.Cashiers.Where(c => c.Id == _cashierId).Select(c => c.Name).FirstOrDefaultAsync()
                ?? string.Empty;
            ErrorMessage = await step(mediator, invoice, cashierName);
        }
        catch (ValidationException ex)
        {
            ErrorMessage = string.Join(" ", ex.Errors.Select(e => e.ErrorMessage).Distinct());
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Reloads the list and the detail (the original's status has changed), then shows the new
    /// document in the receipt dialog.
    /// </summary>
    private async Task<string?> ShowResultAsync(string title, string invoiceNumber, decimal total, string? journal,
        string? qr, int? invoiceId)
    {
        var originalId = SelectedInvoice!.Id;
        await LoadAsync();
        await OpenDetailAsync(originalId);
        if (invoiceId is null or 0)
        {
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            var stored = await db.FiscalInvoices.Where(f => f.InvoiceNumber == invoiceNumber)
                .Select(f => new { f.Id, f.VerificationQRCode }).FirstOrDefaultAsync();
            invoiceId = stored?.Id;
            qr ??= stored?.VerificationQRCode;
        }
        StatusMessage = $"{title} {invoiceNumber} done.";
        LastReceipt = new ReceiptDialogModel(title, invoiceNumber, total, journal ?? string.Empty, qr ?? string.Empty,
            invoiceId);
        await ShowReceiptDialogAsync(LastReceipt);
        return null;
    }

    private async Task ShowReceiptDialogAsync(ReceiptDialogModel model)
    {
        // Only under the desktop lifetime; headless tests read LastReceipt instead.
        if (Avalonia.Application.Current?.ApplicationLifetime
                is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
            await ReceiptDialog.ShowAsync(owner, model, _serviceProvider);
    }
}
