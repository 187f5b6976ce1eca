using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Shifts.Commands;
using JalteTia.Application.Shifts.Queries;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// The logged-in cashier's shift: open it with a float, the running X-report, cash in / out
/// (approved by a manager PIN, since the handler wants a supervisor as approver) and the close
/// with counted cash.
/// </summary>
public partial class ShiftSummaryPageViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private int? _shiftId;
    private CashMovementType _cashMovementType;

    public ManagerPinDialogViewModel ManagerPinDialog { get; }

    public ObservableCollection<PaymentTypeSummary> PaymentTypeTotals { get; } = new();
    public ObservableCollection<CashMovementDto> CashMovements { get; } = new();

    // Open shift
    [ObservableProperty] private bool _hasOpenShift;
    [ObservableProperty] private string _openingFloatText = string.Empty;
    [ObservableProperty] private string? _openShiftError;
    [ObservableProperty] private string? _statusMessage;

    // X-report
    [ObservableProperty] private string _cashierName = string.Empty;
    [ObservableProperty] private DateTime? _shiftStartedAt;
    [ObservableProperty] private int _totalInvoices;
    [ObservableProperty] private int _normalCount;
    [ObservableProperty] private int _refundCount;
    // The X-report query does not count training invoices; only the close response does.
    [ObservableProperty] private int _trainingCount;
    [ObservableProperty] private decimal _totalSales;
    [ObservableProperty] private decimal _openingFloat;
    [ObservableProperty] private decimal _cashSales;
    [ObservableProperty] private decimal _cashRefunds;
    [ObservableProperty] private decimal _cashIn;
    [ObservableProperty] private decimal _cashOut;
    [ObservableProperty] private decimal _cashInDrawer;
    [ObservableProperty] private decimal _expectedCash;

    // Cash movement dialog
    [ObservableProperty] private bool _isCashMovementDialogOpen;
    [ObservableProperty] private string _cashMovementTitle = string.Empty;
    [ObservableProperty] private string _cashMovementAmount = string.Empty;
    [ObservableProperty] private string _cashMovementReason = string.Empty;
    [ObservableProperty] private string? _cashMovementError;

    // Close shift
    [ObservableProperty] private bool _isCloseShiftMode;
    [ObservableProperty] private string _countedCashText = string.Empty;
    [ObservableProperty] private decimal _countedCash;
    [ObservableProperty] private decimal _discrepancy;
    [ObservableProperty] private bool _isDiscrepancyPositive = true;
    [ObservableProperty] private bool _hasCloseWarning;
    [ObservableProperty] private string? _closeWarningMessage;
    [ObservableProperty] private string? _closeShiftError;

    public ShiftSummaryPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        ManagerPinDialog = serviceProvider.GetRequiredService<ManagerPinDialogViewModel>();
        Initialization = LoadAsync();
    }

    /// <summary>The first load, started by the constructor (the shell only constructs pages).</summary>
    public Task Initialization { get; }

    /// <summary>Reads the cashier's open shift and its X-report; with none open, shows the open form.</summary>
    [RelayCommand]
    public async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        var current = await mediator.Send(new GetCurrentShiftQuery(_cashierId));
        _shiftId = current?.ShiftId;
        HasOpenShift = current is not null;
        PaymentTypeTotals.Clear();
        CashMovements.Clear();
        if (current is null) return;

        var summary = await mediator.Send(new GetShiftSummaryQuery(current.ShiftId));
        if (summary is null) return;

        CashierName = summary.CashierName;
        ShiftStartedAt = summary.OpenedAt.ToLocalTime();
        NormalCount = summary.InvoiceCount;
        RefundCount = summary.CreditNoteCount;
        TotalInvoices = summary.InvoiceCount + summary.CreditNoteCount;
        TotalSales = summary.InvoiceTotal;
        OpeningFloat = summary.OpeningFloat;
        CashSales = summary.SalesCash;
        CashRefunds = summary.CashRefunds;
        CashIn = summary.CashIn;
        CashOut = summary.CashOut;
        CashInDrawer = summary.ExpectedCash;
        ExpectedCash = summary.ExpectedCash;
        foreach (var p in summary.PaymentsByType) PaymentTypeTotals.Add(p);
        // Stored in UTC; the list shows the local time.
        foreach (var m in summary.Movements) CashMovements.Add(m with { CreatedAt = m.CreatedAt.ToLocalTime() });
    }

    [RelayCommand]
    private async Task OpenShift()
    {
        OpenShiftError = null;
        StatusMessage = null;
        if (ParseAmount(OpeningFloatText) is not decimal openingFloat)
        {
            OpenShiftError = "Enter the opening float as an amount, e.g. 100.00.";
            return;
        }
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new OpenShiftCommand(_cashierId, openingFloat));
            OpeningFloatText = string.Empty;
            await LoadAsync();
        }
        catch (ValidationException ex)
        {
            OpenShiftError = ValidationMessage(ex);
        }
    }

    // "On" keeps the method names apart from the CashIn/CashOut amounts; the commands are still
    // CashInCommand and CashOutCommand.
    [RelayCommand]
    private void OnCashIn() => OpenCashMovementDialog(CashMovementType.In, "Cash In");

    [RelayCommand]
    private void OnCashOut() => OpenCashMovementDialog(CashMovementType.Out, "Cash Out");

    private void OpenCashMovementDialog(CashMovementType type, string title)
    {
        _cashMovementType = type;
        CashMovementTitle = title;
        CashMovementAmount = string.Empty;
        CashMovementReason = string.Empty;
        CashMovementError = null;
        IsCashMovementDialogOpen = true;
    }

    [RelayCommand]
    private void RecordCashMovement()
    {
        CashMovementError = null;
        // Text that is not a number goes as 0, which the validator refuses with its message.
        var amount = ParseAmount(CashMovementAmount) ?? 0m;
        var type = _cashMovementType;
        var reason = CashMovementReason ?? string.Empty;
        // The PIN prompt lies under this dialog in the page, so the dialog steps aside while it
        // asks and comes back with the error if the movement is refused.
        IsCashMovementDialogOpen = false;
        ManagerPinDialog.RequestPin(() => _ = SendCashMovementAsync(type, amount, reason));
    }

    private async Task SendCashMovementAsync(CashMovementType type, decimal amount, string reason)
    {
        if (_shiftId is not int shiftId || ManagerPinDialog.LastVerifiedManagerCashierId is not int approverId)
            return;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new RecordCashMovementCommand(shiftId, type, amount, reason, approverId));
            await LoadAsync();
        }
        catch (ValidationException ex)
        {
            IsCashMovementDialogOpen = true;
            CashMovementError = ValidationMessage(ex);
        }
    }

    [RelayCommand]
    private void CancelCashMovement()
    {
        IsCashMovementDialogOpen = false;
        CashMovementError = null;
    }

    [RelayCommand]
    private async Task BeginCloseShift()
    {
        await LoadAsync();
        CloseShiftError = null;
        CountedCashText = string.Empty;
        UpdateReconciliation();
        IsCloseShiftMode = true;
    }

    partial void OnCountedCashTextChanged(string value) => UpdateReconciliation();

    private void UpdateReconciliation()
    {
        var counted = ParseAmount(CountedCashText);
        CountedCash = counted ?? 0m;
        Discrepancy = CountedCash - ExpectedCash;
        IsDiscrepancyPositive = Discrepancy >= 0;
        HasCloseWarning = counted is null;
        CloseWarningMessage = counted is null ? "Count the drawer and enter the counted cash." : null;
    }

    [RelayCommand]
    private async Task ConfirmCloseShift()
    {
        if (_shiftId is not int shiftId || HasCloseWarning) return;
        CloseShiftError = null;
        CloseShiftResponse closed;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            closed = await mediator.Send(new CloseShiftCommand(shiftId, CountedCash));
        }
        catch (ValidationException ex)
        {
            CloseShiftError = ValidationMessage(ex);
            return;
        }

        IsCloseShiftMode = false;
        var backup = await BackupNoticeAsync();
        StatusMessage = string.Format(CultureInfo.CurrentCulture,
            "Shift closed. Expected {0:N2}, counted {1:N2}, discrepancy {2:N2}.{3}",
            closed.ExpectedCash, closed.CountedCash, closed.Discrepancy,
            backup is null ? string.Empty : " " + backup);
        await LoadAsync();
    }

    [RelayCommand]
    private void CancelCloseShift()
    {
        IsCloseShiftMode = false;
        CloseShiftError = null;
    }

    /// <summary>
    /// The close handler starts the backup upload itself (Sync.AutoBackupOnShiftClose) and does not
    /// wait for it; this tells the cashier whether it can reach a back office at all.
    /// </summary>
    private async Task<string?> BackupNoticeAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var auto = await settings.GetAsync(SettingKeys.BackupOnShiftClose, "true") ?? "true";
        if (!string.Equals(auto, "true", StringComparison.OrdinalIgnoreCase)) return null;

        var enabled = await settings.GetAsync("Sync.Enabled", "false") ?? "false";
        var activated = await settings.GetAsync("Sync.IsActivated", "false") ?? "false";
        var apiUrl = await settings.GetAsync("Sync.ApiUrl");
        var hasBackOffice = string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase)
                            && string.Equals(activated, "true", StringComparison.OrdinalIgnoreCase)
                            && !string.IsNullOrWhiteSpace(apiUrl);
        return hasBackOffice
            ? "Backup is being uploaded to the back office."
            : "Backup not uploaded: no back office is configured (Settings → Sync).";
    }

    private static decimal? ParseAmount(string? text) =>
        decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var value) ? value : null;

    // Handlers throw ValidationException with a message and no errors; validators fill Errors.
    private static string ValidationMessage(ValidationException ex) =>
        ex.Errors.Any()
            ? string.Join(Environment.NewLine, ex.Errors.Select(e => e.ErrorMessage).Distinct())
            : ex.Message;
}
