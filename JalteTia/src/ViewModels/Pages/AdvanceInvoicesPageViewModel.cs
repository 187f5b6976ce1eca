/*
 * Drives a page that lists advance invoice collections, but only when a license check finds the
 * Pro tier. InitializeAsync runs that check first and loads rows only if IsPro is set. Every data
 * access opens its own DI scope and sends a MediatR request or queries the database context.
 * Changes to the tab flags, the search term and the selected row go through generated change hooks
 * that reload the list or fetch the detail. The open, sale, refund and finalize commands share one
 * sequence: show a dialog, reload the list, send a thermal print for the new fiscal invoice, then
 * show a receipt dialog.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Advance.Commands;
using JalteTia.Application.Advance.Queries;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Receipts.Commands;
using JalteTia.Domain.Enums;
using JalteTia.ViewModels.Dialogs;
using JalteTia.Views.Dialogs;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Microsoft.Extensions.DependencyInjection;
using MediatR;

namespace JalteTia.ViewModels.Pages;

public partial class AdvanceInvoicesPageViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Passed unchanged to every dialog view model created here.
    /// </summary>
    private readonly int _cashierId;

    [ObservableProperty] private bool _isPro;
    [ObservableProperty] private bool _isProbing;
    [ObservableProperty] private string? _licenseError;

    [ObservableProperty] private bool _isOpenTab = true;
    [ObservableProperty] private bool _isClosedTab;
    [ObservableProperty] private string? _searchTerm;

    public ObservableCollection<AdvanceCollectionSummary> Rows { get; } = new();

    [ObservableProperty] private AdvanceCollectionSummary? _selectedRow;
    [ObservableProperty] private AdvanceCollectionDetail? _detail;
    [ObservableProperty] private string? _statusMessage;

    /// <summary>
    /// Computed from SelectedRow, so OnSelectedRowChanged raises its change notification by hand;
    /// it is also the CanExecute gate for sale, refund and finalize.
    /// </summary>
    public bool HasOpenSelection => SelectedRow is not null && SelectedRow.ClosedAt is null;
    public bool HasSelection => SelectedRow is not null;

    public AdvanceInvoicesPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
    }

    public async Task InitializeAsync()
    {
        await RefreshLicenseAsync(forceRefresh: false);
        if (IsPro) await LoadAsync();
    }

    [RelayCommand]
    private async Task RefreshLicense()
    {
        await RefreshLicenseAsync(forceRefresh: true);
    }

    /// <summary>
    /// Initialization passes forceRefresh false and the command passes true. Any exception is
    /// treated as unlicensed: IsPro is cleared and the exception message becomes LicenseError.
    /// IsProbing is reset in finally on both paths.
    /// </summary>
    private async Task RefreshLicenseAsync(bool forceRefresh)
    {
        IsProbing = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var status = await mediator.Send(new CheckSdcProLicenseQuery(forceRefresh));
            IsPro = status.IsPro;
            LicenseError = status.Error;
        }
        catch (Exception ex)
        {
            LicenseError = ex.Message;
            IsPro = false;
        }
        finally
        {
            IsProbing = false;
        }
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        // Also reached from the tab and search hooks, which fire even on unlicensed pages; this
        // guard makes those calls no-ops.
        if (!IsPro) return;
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        // The anchor number is captured before Rows is rebuilt so the same collection can be
        // reselected. If that anchor is absent from the new list, FirstOrDefault gives null and
        // the selection clears.
        var previousSelection = SelectedRow?.AnchorInvoiceNumber;

        // The closed tab uses the closed query; otherwise the open query runs, and both receive
        // the current search term, which may be null.
        var rows = IsClosedTab
            ? await mediator.Send(new ListClosedAdvanceCollectionsQuery(SearchTerm))
            : await mediator.Send(new ListOpenAdvanceCollectionsQuery(SearchTerm));

        Rows.Clear();
        foreach (var r in rows) Rows.Add(r);

        if (previousSelection is not null)
        {
            var reselect = Rows.FirstOrDefault(r => r.AnchorInvoiceNumber == previousSelection);
            SelectedRow = reselect;
        }
        else
        {
            SelectedRow = null;
        }
    }

    /// <summary>
    /// Failures do not propagate. The message goes to StatusMessage and Detail is set to null,
    /// which makes Finalize stop at its own null check.
    /// </summary>
    private async Task LoadDetailAsync(string anchor)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var d = await mediator.Send(new GetAdvanceCollectionDetailQuery(anchor));
            Detail = d;
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
            Detail = null;
        }
    }

    [RelayCommand]
    private async Task OpenCollection()
    {
        // Without a classic desktop main window there is no dialog owner, so the command does
        // nothing.
        var owner = GetOwnerWindow();
        if (owner is null) return;

        var vm = new OpenAdvanceCollectionViewModel(_serviceProvider, _cashierId);
        var response = await OpenAdvanceCollectionDialog.ShowAsync(owner, vm);
        // A null response means the dialog was cancelled, and nothing is reloaded or printed.
        if (response is null) return;

        await LoadAsync();
        // Selects the newly opened collection by matching its anchor to the invoice number
        // returned by the dialog.
        SelectedRow = Rows.FirstOrDefault(r => r.AnchorInvoiceNumber == response.InvoiceNumber);

        // The thermal print is sent before the receipt dialog opens. Print errors only set
        // StatusMessage, so the dialog still appears.
        await AutoFireReceiptAsync(response.FiscalInvoiceId);

        await ReceiptDialog.ShowAsync(owner, new ReceiptDialogModel(
            "Advance — Opened", response.InvoiceNumber, response.TotalAmount,
            response.Journal, response.VerificationQRCode, response.FiscalInvoiceId),
            _serviceProvider);
    }

    [RelayCommand(CanExecute = nameof(HasOpenSelection))]
    private async Task AddAdvanceSale()
    {
        if (SelectedRow is null) return;
        var owner = GetOwnerWindow();
        if (owner is null) return;

        var vm = new AdvanceLineViewModel(_serviceProvider, _cashierId)
        {
            AnchorInvoiceNumber = SelectedRow.AnchorInvoiceNumber,
            IsRefund = false,
        };
        var response = await AdvanceLineDialog.ShowSaleAsync(owner, vm);
        if (response is null) return;

        await LoadAsync();
        // After the list reloads, the detail is fetched again so its recap and chain include the
        // line just added.
        await LoadDetailAsync(SelectedRow.AnchorInvoiceNumber);

        await AutoFireReceiptAsync(response.FiscalInvoiceId);

        await ReceiptDialog.ShowAsync(owner, new ReceiptDialogModel(
            "Advance Sale", response.InvoiceNumber, response.TotalAmount,
            response.Journal, response.VerificationQRCode, response.FiscalInvoiceId),
            _serviceProvider);
    }

    [RelayCommand(CanExecute = nameof(HasOpenSelection))]
    private async Task AddAdvanceRefund()
    {
        if (SelectedRow is null) return;
        var owner = GetOwnerWindow();
        if (owner is null) return;

        // Same flow as the sale command, but IsRefund is true and the refund dialog variant is
        // used.
        var vm = new AdvanceLineViewModel(_serviceProvider, _cashierId)
        {
            AnchorInvoiceNumber = SelectedRow.AnchorInvoiceNumber,
            IsRefund = true,
        };
        var response = await AdvanceLineDialog.ShowRefundAsync(owner, vm);
        if (response is null) return;

        await LoadAsync();
        await LoadDetailAsync(SelectedRow.AnchorInvoiceNumber);

        await AutoFireReceiptAsync(response.FiscalInvoiceId);

        await ReceiptDialog.ShowAsync(owner, new ReceiptDialogModel(
            "Advance Refund", response.InvoiceNumber, response.TotalAmount,
            response.Journal, response.VerificationQRCode, response.FiscalInvoiceId),
            _serviceProvider);
    }

    [RelayCommand(CanExecute = nameof(HasOpenSelection))]
    private async Task Finalize()
    {
        if (SelectedRow is null) return;
        var owner = GetOwnerWindow();
        if (owner is null) return;

        var detail = Detail;
        // A cached Detail is reused only if it belongs to the selected anchor; otherwise it is
        // fetched now. A fetch failure leaves Detail null and stops here.
        if (detail is null || detail.Summary.AnchorInvoiceNumber != SelectedRow.AnchorInvoiceNumber)
        {
            await LoadDetailAsync(SelectedRow.AnchorInvoiceNumber);
            detail = Detail;
        }
        if (detail is null) return;

        // Totals come from the detail recap. For example, sales of 500 and refunds of 120 give
        // NetAdvances of 380.
        var vm = new FinalizeAdvanceViewModel(_serviceProvider, _cashierId)
        {
            AnchorInvoiceNumber = SelectedRow.AnchorInvoiceNumber,
            AdvanceSales = detail.SdcRecap.TotalAdvanceSales,
            AdvanceRefunds = detail.SdcRecap.TotalAdvanceRefunds,
            NetAdvances = detail.SdcRecap.TotalAdvanceSales - detail.SdcRecap.TotalAdvanceRefunds,
        };
        var response = await FinalizeAdvanceDialog.ShowAsync(owner, vm);
        if (response is null) return;

        await LoadAsync();

        await AutoFireReceiptAsync(response.FiscalInvoiceId);

        await ReceiptDialog.ShowAsync(owner, new ReceiptDialogModel(
            "Final Delivery", response.InvoiceNumber, response.FinalAmount,
            response.Journal, response.VerificationQRCode, response.FiscalInvoiceId),
            _serviceProvider);
    }

    private async Task AutoFireReceiptAsync(int invoiceId)
    {
        // Invoice ids of zero or below are skipped. Print exceptions go to StatusMessage instead
        // of propagating to the calling command.
        if (invoiceId <= 0) return;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new PrintReceiptCommand(invoiceId, ReceiptOutputType.ThermalOnly));
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private async Task ViewChainInvoice(string invoiceNumber)
    {
        // Blank numbers are ignored. The lookup projects only the columns the receipt dialog needs
        // and takes the first invoice with that number.
        if (string.IsNullOrWhiteSpace(invoiceNumber)) return;

        var owner = GetOwnerWindow();
        if (owner is null) return;

        using var scope = _serviceProvider.CreateScope();
        var invoice = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>()
            .FiscalInvoices.Where(i => i.InvoiceNumber == invoiceNumber)
            .Select(i => new { i.Id, i.InvoiceNumber, i.TotalAmount, i.Journal, i.VerificationQRCode, i.InvoiceType })
            .FirstOrDefault();

        if (invoice is null) { StatusMessage = "Invoice not found"; return; }

        await ReceiptDialog.ShowAsync(owner, new ReceiptDialogModel(
            $"Invoice {invoice.InvoiceNumber}", invoice.InvoiceNumber, invoice.TotalAmount,
            invoice.Journal, invoice.VerificationQRCode, invoice.Id), _serviceProvider);
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task Reprint(string invoiceNumber)
    {
        // Only invoice numbers in the current Detail chain can be reprinted. The id is then
        // resolved from the database as a nullable int, so a missing invoice gives null rather
        // than 0.
        var row = Detail?.FullChain.FirstOrDefault(c => c.InvoiceNumber == invoiceNumber);
        if (row is null) return;

        using var scope = _serviceProvider.CreateScope();
        var invoice = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>()
            .FiscalInvoices.Where(i => i.InvoiceNumber == row.InvoiceNumber)
            .Select(i => (int?)i.Id)
            .FirstOrDefault();
        if (invoice is null) { StatusMessage = "Invoice not found for reprint"; return; }

        var result = await scope.ServiceProvider.GetRequiredService<IMediator>()
            .Send(new ReprintReceiptCommand(invoice.Value));
        // Reports success, or the command's error message, falling back to a generic text when
        // that message is null.
        StatusMessage = result.Success ? "Receipt reprinted" : result.ErrorMessage ?? "Reprint failed";
    }

    /// <summary>
    /// Returns null when the application lifetime is not a classic desktop one or it has no main
    /// window.
    /// </summary>
    private static Window? GetOwnerWindow()
        => (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    /// <summary>
    /// Keeps the two tab flags mutually exclusive: turning one on clears the other, and turning one
    /// off sets the other. The field is already updated when the hook runs, so the nested set stops
    /// after one step, and each hook in the chain starts its own un-awaited LoadAsync.
    /// </summary>
    partial void OnIsOpenTabChanged(bool value)
    {
        if (value && IsClosedTab) IsClosedTab = false;
        if (!value && !IsClosedTab) IsClosedTab = true;
        _ = LoadAsync();
    }

    partial void OnIsClosedTabChanged(bool value)
    {
        if (value && IsOpenTab) IsOpenTab = false;
        if (!value && !IsOpenTab) IsOpenTab = true;
        _ = LoadAsync();
    }

    /// <summary>
    /// Every change to the search term starts a reload immediately, without awaiting it.
    /// </summary>
    partial void OnSearchTermChanged(string? value) => _ = LoadAsync();

    partial void OnSelectedRowChanged(AdvanceCollectionSummary? value)
    {
        // Raises notifications for both computed properties and has each command re-check
        // CanExecute, so buttons follow the new selection.
        OnPropertyChanged(nameof(HasOpenSelection));
        OnPropertyChanged(nameof(HasSelection));
        OpenCollectionCommand?.NotifyCanExecuteChanged();
        AddAdvanceSaleCommand?.NotifyCanExecuteChanged();
        AddAdvanceRefundCommand?.NotifyCanExecuteChanged();
        FinalizeCommand?.NotifyCanExecuteChanged();
        ReprintCommand?.NotifyCanExecuteChanged();
        // A null selection clears the detail directly; otherwise the detail fetch runs without
        // being awaited.
        if (value is null) Detail = null;
        else _ = LoadDetailAsync(value.AnchorInvoiceNumber);
    }
}
