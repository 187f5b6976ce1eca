/*
 * Backs a hotel-stay checkout dialog. It loads the stay detail and a rate-override setting,
 * filters folio lines for the grid, lets the user edit the folio, and submits checkout with the
 * chosen payment type. Each server operation creates its own DI scope and sends one MediatR
 * request, so no scoped service outlives a single call. Editing actions start only while the stay
 * is open, and rate overrides, adjustments and line removals wait for the shared ManagerPinDialog
 * callback before submitting and reloading. Failures end up in ErrorMessage instead of
 * propagating, and OwnerWindow must be set before any inner dialog can open.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Hotel.Folio.Commands;
using JalteTia.Application.Hotel.Stays.Commands;
using JalteTia.Application.Hotel.Stays.Queries;
using JalteTia.Domain.Enums;
using JalteTia.Views.Dialogs;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

public partial class CheckoutDialogViewModel : ObservableObject
{
    /// <summary>
    /// Root provider used as a scope factory, so scoped services such as the DbContext and mediator
    /// are disposed after every operation.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// The cashier identity and shift are passed into every command, which records them as the
    /// acting user.
    /// </summary>
    private readonly int _cashierId;
    private readonly string _cashierName;
    private readonly int _shiftId;

    public CheckoutDialogViewModel(
        IServiceProvider serviceProvider,
        int stayId,
        int cashierId,
        string cashierName,
        int shiftId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        _cashierName = cashierName;
        _shiftId = shiftId;
        StayId = stayId;
        // Resolved once and shared by all PIN-gated actions; their callbacks read its LastVerified
        // properties after verification succeeds.
        ManagerPinDialog = serviceProvider.GetRequiredService<ManagerPinDialogViewModel>();
        // A constructor cannot await, so the load is discarded. LoadAsync catches every exception
        // into ErrorMessage, so the discarded task never faults.
        _ = LoadAsync();
    }

    public int StayId { get; }

    public ManagerPinDialogViewModel ManagerPinDialog { get; }

    [ObservableProperty]
    private StayDetail? _detail;

    partial void OnDetailChanged(StayDetail? value) => RefreshVisibleLines();

    // Which payment method toggle is active.
    [ObservableProperty]
    private PaymentType _selectedPaymentType = PaymentType.Cash;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isSubmitting;

    [ObservableProperty]
    private CheckoutStayResponse? _result;

    // Show/hide removed lines in folio grid.
    [ObservableProperty]
    private bool _showRemoved;

    partial void OnShowRemovedChanged(bool value) => RefreshVisibleLines();

    // Remove-line confirmation.
    [ObservableProperty]
    private int? _pendingRemoveFolioItemId;

    [ObservableProperty]
    private bool _isConfirmRemoveVisible;

    // Rate overrides feature flag.
    [ObservableProperty]
    private bool _rateOverridesEnabled;

    /// <summary>
    /// Computed from Detail without an automatic change notification. LoadAsync raises it
    /// explicitly after assigning Detail.
    /// </summary>
    public bool IsStayOpen => Detail?.Status == StayStatus.Open;

    public bool IsCashSelected
    {
        get => SelectedPaymentType == PaymentType.Cash;
        set
        {
            // Setting false leaves the payment type unchanged but still raises both notifications.
            // For example, unchecking Cash while Cash is selected makes the toggle re-read true
            // and snap back.
            if (value)
                SelectedPaymentType = PaymentType.Cash;
            OnPropertyChanged(nameof(IsCashSelected));
            OnPropertyChanged(nameof(IsCardSelected));
        }
    }

    public bool IsCardSelected
    {
        get => SelectedPaymentType == PaymentType.Card;
        set
        {
            if (value)
                SelectedPaymentType = PaymentType.Card;
            OnPropertyChanged(nameof(IsCardSelected));
            OnPropertyChanged(nameof(IsCashSelected));
        }
    }

    public ObservableCollection<FolioLine> VisibleFolioLines { get; } = new();

    public async Task LoadAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            var settingsService = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            // ConfigureAwait(true) keeps the continuation on the UI context, because bound
            // properties are set afterwards. A missing or null value becomes "false", and only a
            // case-insensitive "true" enables overrides.
            var rateOverridesValue = await settingsService.GetAsync(
                "Hotel.RateOverridesEnabled", "false").ConfigureAwait(true) ?? "false";
            RateOverridesEnabled = string.Equals(rateOverridesValue, "true", StringComparison.OrdinalIgnoreCase);

            // The generated setter skips OnDetailChanged when the new value equals the old one.
            // The explicit refresh below therefore guarantees the grid is rebuilt on every load.
            Detail = await mediator.Send(new GetStayDetailQuery(StayId));
            RefreshVisibleLines();
            OnPropertyChanged(nameof(IsStayOpen));
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Called after each successful edit so the totals and lines reflect the server state.
    /// </summary>
    public Task RefreshAsync() => LoadAsync();

    private void RefreshVisibleLines()
    {
        // Rebuilds the collection in Detail.FolioLines order. For example, with 5 lines of which 2
        // are inactive, 3 are shown, or all 5 when ShowRemoved is on.
        VisibleFolioLines.Clear();
        if (Detail is null) return;
        foreach (var line in Detail.FolioLines)
        {
            if (line.IsActive || ShowRemoved)
                VisibleFolioLines.Add(line);
        }
    }

    // Add room service line.
    [RelayCommand]
    public async Task OpenAddRoomServiceAsync()
    {
        if (Detail is null || Detail.Status != StayStatus.Open) return;
        var owner = OwnerWindow;
        if (owner is null) return;

        // The folio id is read fresh from the database; 0 means no folio exists for the stay.
        var folioId = await GetFolioIdAsync();
        if (folioId <= 0)
        {
            ErrorMessage = "Folio not found.";
            return;
        }

        // The room-service dialog saves the line itself. Only an explicit true result triggers a
        // reload; a cancel or null leaves the view as it is.
        var vm = new RoomServiceLineDialogViewModel(_serviceProvider, folioId, _cashierId, _shiftId);
        var dialog = new RoomServiceLineDialog { DataContext = vm };
        var result = await dialog.ShowDialog<bool?>(owner);
        if (result == true)
            await RefreshAsync();
    }

    // Rate override dialog + manager PIN.
    [RelayCommand]
    public async Task OpenRateOverrideDialogAsync()
    {
        if (Detail is null || Detail.Status != StayStatus.Open) return;
        var owner = OwnerWindow;
        if (owner is null) return;

        // Prefills the dialog with the stay's nightly rate and any existing override.
        var vm = new RateOverrideDialogViewModel(Detail.NightlyRate, Detail.RateOverride);
        var dialog = new RateOverrideDialog { DataContext = vm };
        var result = await dialog.ShowDialog<RateOverrideFormData?>(owner);
        if (result is null) return;

        var data = result;
        // RequestPin runs the callback only after the PIN prompt. The callback submits only when
        // both a manager id and a non-empty name were verified.
        ManagerPinDialog.RequestPin(() =>
        {
            var mgrId = ManagerPinDialog.LastVerifiedManagerCashierId;
            var mgrName = ManagerPinDialog.LastVerifiedManagerName;
            if (mgrId is null || string.IsNullOrEmpty(mgrName))
            {
                ErrorMessage = "Manager verification failed.";
                return;
            }
            // Discarded task; SubmitRateOverrideAsync catches its own errors into ErrorMessage.
            _ = SubmitRateOverrideAsync(data, mgrId.Value, mgrName);
        });
    }

    private async Task SubmitRateOverrideAsync(RateOverrideFormData data, int managerCashierId, string managerName)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            // Records the acting cashier and the approving manager separately.
            await mediator.Send(new UpdateStayRateOverrideCommand(
                StayId, data.RateOverride, data.Reason,
                _cashierId, managerCashierId, managerName));
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    // Folio adjustment.
    [RelayCommand]
    public async Task OpenAddAdjustmentAsync()
    {
        if (Detail is null || Detail.Status != StayStatus.Open) return;
        var owner = OwnerWindow;
        if (owner is null) return;

        var folioId = await GetFolioIdAsync();
        if (folioId <= 0)
        {
            ErrorMessage = "Folio not found.";
            return;
        }

        IReadOnlyList<string> taxLabels;
        using (var scope = _serviceProvider.CreateScope())
        {
            // Tax labels come from the SDC status monitor at the moment the dialog opens.
            taxLabels = scope.ServiceProvider
                .GetRequiredService<ISdcStatusMonitor>()
                .TaxLabels
                .Select(t => t.Label)
                .ToList();
        }
        // With no labels available, a single fallback label is offered so the dialog always has a
        // choice.
        if (taxLabels.Count == 0)
            taxLabels = ["A"];

        var vm = new AdjustmentDialogViewModel(taxLabels);
        var dialog = new AdjustmentDialog { DataContext = vm };
        var result = await dialog.ShowDialog<AdjustmentFormData?>(owner);
        if (result is null) return;

        var data = result;
        ManagerPinDialog.RequestPin(() =>
        {
            var mgrId = ManagerPinDialog.LastVerifiedManagerCashierId;
            var mgrName = ManagerPinDialog.LastVerifiedManagerName;
            if (mgrId is null || string.IsNullOrEmpty(mgrName))
            {
                ErrorMessage = "Manager verification failed.";
                return;
            }
            // folioId was looked up before the PIN prompt and is captured by the closure.
            _ = SubmitAdjustmentAsync(folioId, data, mgrId.Value, mgrName);
        });
    }

    private async Task SubmitAdjustmentAsync(int folioId, AdjustmentFormData data, int managerCashierId, string managerName)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new AddFolioAdjustmentCommand(
                folioId, data.Description, data.Quantity, data.SignedUnitPrice,
                data.TaxLabel, data.Reason, _cashierId, managerCashierId, managerName, _shiftId));
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    // Remove folio line with confirmation panel.
    [RelayCommand]
    public void RequestRemoveLine(int folioItemId)
    {
        // Only marks the line and shows the confirmation panel; nothing is sent yet.
        if (Detail is null || Detail.Status != StayStatus.Open) return;
        PendingRemoveFolioItemId = folioItemId;
        IsConfirmRemoveVisible = true;
    }

    [RelayCommand]
    public void CancelRemoveLine()
    {
        // Clears both values so a later confirm finds no pending id and does nothing.
        PendingRemoveFolioItemId = null;
        IsConfirmRemoveVisible = false;
    }

    [RelayCommand]
    public void ConfirmRemoveLine()
    {
        // The id is copied before the PIN prompt so the callback uses the value confirmed here,
        // even if the property changes meanwhile.
        var id = PendingRemoveFolioItemId;
        if (id is null) return;
        IsConfirmRemoveVisible = false;
        ManagerPinDialog.RequestPin(() =>
        {
            var mgrId = ManagerPinDialog.LastVerifiedManagerCashierId;
            var mgrName = ManagerPinDialog.LastVerifiedManagerName;
            if (mgrId is null || string.IsNullOrEmpty(mgrName))
            {
                ErrorMessage = "Manager verification failed.";
                return;
            }
            _ = SubmitRemoveAsync(id.Value, mgrId.Value, mgrName);
        });
    }

    private async Task SubmitRemoveAsync(int folioItemId, int managerCashierId, string managerName)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            // Every removal from this dialog carries the same fixed reason text.
            await mediator.Send(new RemoveFolioItemCommand(
                folioItemId, "Removed via Checkout dialog",
                _cashierId, managerCashierId, managerName));
            // Cleared only on success. On failure the id stays set while the panel remains hidden.
            PendingRemoveFolioItemId = null;
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    // Helper: look up the folio id for the current stay.
    private async Task<int> GetFolioIdAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
        // Takes the first folio for the stay. A missing folio yields 0, which callers reject with
        // their <= 0 check.
        var folio = await db.Folios.FirstOrDefaultAsync(f => f.StayId == StayId);
        return folio?.Id ?? 0;
    }


    // View sets this to its own Window so the ViewModel can host inner
    // dialogs over the right parent.
    public Window? OwnerWindow { get; set; }

    // Submits the checkout. Returns true on success; on failure sets
    // ErrorMessage and leaves IsSubmitting false.
    public async Task<bool> SubmitAsync()
    {
        // Clears any earlier error so a retry starts clean.
        ErrorMessage = null;
        IsSubmitting = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            var response = await mediator.Send(new CheckoutStayCommand(
                StayId,
                SelectedPaymentType,
                _cashierId,
                _cashierName,
                _shiftId));

            // Result exposes the checkout response to the view, and the true return signals
            // success.
            Result = response;
            return true;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            return false;
        }
        finally
        {
            // Runs on both the success and the failure path, so the busy flag never sticks.
            IsSubmitting = false;
        }
    }
}
