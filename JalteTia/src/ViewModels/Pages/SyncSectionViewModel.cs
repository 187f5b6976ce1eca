/*
 * Backs the sync and licence settings card: it loads saved sync settings into bindable properties,
 * mirrors the live status from an optional sync status monitor, and exposes commands to activate
 * the device or unchain it from the back office. Data enters three ways: settings read once at
 * startup, snapshots pushed by the monitor, and results of MediatR commands sent from short-lived
 * DI scopes. After a successful activation, a manager PIN prompt gates a second, store-wide
 * bootstrap. Dispose must be called to drop the monitor subscription.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Setup.Bootstrap;
using JalteTia.Application.Setup.Commands;
using JalteTia.Application.Sync;
using JalteTia.Application.Sync.Commands;
using JalteTia.ViewModels;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Drives the "Sync &amp; License" card in Settings.
///
/// First-time activation goes through <see cref="ActivateCommand"/> which
/// runs <see cref="ActivateDeviceWithSyncCommand"/>.
///
/// The status pill subscribes to <see cref="ISyncStatusMonitor"/> so the
/// back office marking the device BLOCKED reflects here without requiring
/// the cashier to log out or retry.
/// </summary>
public partial class SyncSectionViewModel : ObservableObject, IDisposable
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Null when no monitor is registered; every use is guarded, so the card then shows only what
    /// settings and commands provide.
    /// </summary>
    private readonly ISyncStatusMonitor? _monitor;
    /// <summary>
    /// Holds the exact delegate added to StatusChanged so Dispose can remove it.
    /// </summary>
    private readonly Action<SyncStatusSnapshot>? _monitorHandler;

    public string DisplayName => "Sync";

    [ObservableProperty] private bool _isActivated;
    [ObservableProperty] private string _apiUrl = "https://localhost:8443";
    [ObservableProperty] private string _registrationCode = string.Empty;
    [ObservableProperty] private string _deviceName = string.Empty;
    [ObservableProperty] private string _storeName = string.Empty;
    [ObservableProperty] private int? _deviceId;
    [ObservableProperty] private string _licenseTier = string.Empty;
    [ObservableProperty] private string _clientFingerprint = string.Empty;
    [ObservableProperty] private string _connectionStatusLabel = "Not configured";
    [ObservableProperty] private string _connectionStatusClass = "neutral";
    [ObservableProperty] private string? _connectionMessage;
    [ObservableProperty] private DateTime? _lastSyncAt;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private bool _isStatusError;
    [ObservableProperty] private bool _isWorking;
    [ObservableProperty] private bool _isUnchainConfirmVisible;

    public ManagerPinDialogViewModel ManagerPinDialog { get; }

    public SyncSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;

        // GetService rather than GetRequiredService, so a missing monitor is tolerated instead of
        // throwing.
        _monitor = serviceProvider.GetService<ISyncStatusMonitor>();
        if (_monitor is not null)
        {
            _monitorHandler = OnMonitorChanged;
            _monitor.StatusChanged += _monitorHandler;
            // Applied before settings load, so the label may briefly use IsActivated's default of
            // false until LoadAsync applies the snapshot again.
            ApplySnapshot(_monitor.Current);
        }

        ManagerPinDialog = serviceProvider.GetRequiredService<ManagerPinDialogViewModel>();

        // Not awaited; the constructor returns at once and properties fill in as each setting
        // arrives.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var certs = scope.ServiceProvider.GetRequiredService<ISyncCertificateService>();

        // Each value falls back to the same default when the stored value is null, matching the
        // field initialisers.
        ApiUrl = await settings.GetAsync("Sync.ApiUrl", "https://localhost:8443") ?? "https://localhost:8443";
        RegistrationCode = await settings.GetAsync("Sync.RegistrationCode", string.Empty) ?? string.Empty;
        DeviceName = await settings.GetAsync("Sync.DeviceName", string.Empty) ?? string.Empty;
        StoreName = await settings.GetAsync("Sync.StoreName", string.Empty) ?? string.Empty;
        LicenseTier = await settings.GetAsync("Sync.LicenseTier", string.Empty) ?? string.Empty;
        var isActivated = await settings.GetAsync("Sync.IsActivated", "false") ?? "false";
        // Case-insensitive, so a stored "TRUE" also counts as activated; anything else, including
        // a missing key, is false.
        IsActivated = string.Equals(isActivated, "true", StringComparison.OrdinalIgnoreCase);

        var deviceIdText = await settings.GetAsync("Sync.DeviceId", null);
        // A missing or non-numeric id becomes null rather than throwing.
        DeviceId = int.TryParse(deviceIdText, out var id) ? id : null;

        ClientFingerprint = certs.GetOrCreateFingerprint();

        if (_monitor is not null)
        {
            // Reapplied because the Disconnected label depends on IsActivated, which is only known
            // now; with a Disconnected snapshot and "true" stored, the label becomes
            // "Disconnected" instead of "Not configured".
            ApplySnapshot(_monitor.Current);
        }
    }

    private void OnMonitorChanged(SyncStatusSnapshot snapshot)
    {
        // Posts to the UI thread so the property changes the view binds to happen there, whichever
        // thread raises the event.
        Dispatcher.UIThread.Post(() => ApplySnapshot(snapshot));
    }

    /// <summary>
    /// Maps the status to a label and a style class; any status other than Online, Offline or
    /// Blocked falls through to the activation-dependent pair.
    /// </summary>
    private void ApplySnapshot(SyncStatusSnapshot s)
    {
        (ConnectionStatusLabel, ConnectionStatusClass) = s.Status switch
        {
            SyncStatus.Online => ("Connected", "online"),
            SyncStatus.Offline => ("Offline — retrying", "offline"),
            SyncStatus.Blocked => ("Blocked by back office", "blocked"),
            SyncStatus.Disconnected or _ => IsActivated
                ? ("Disconnected", "neutral")
                : ("Not configured", "neutral"),
        };
        ConnectionMessage = s.Message;
        LastSyncAt = s.LastSyncAt;

        // Only non-empty values overwrite, so a snapshot lacking identity keeps what settings or
        // activation supplied.
        if (!string.IsNullOrEmpty(s.DeviceName)) DeviceName = s.DeviceName;
        if (!string.IsNullOrEmpty(s.StoreName)) StoreName = s.StoreName;
        if (s.DeviceId is not null) DeviceId = s.DeviceId;
        if (!string.IsNullOrEmpty(s.LicenseTier)) LicenseTier = s.LicenseTier;

        // Disconnected snapshot means the monitor cleared the identity — ensure
        // the panel stays in its "not activated" state.
        if (s.Status == SyncStatus.Disconnected && string.IsNullOrEmpty(s.DeviceName))
        {
            IsActivated = false;
            DeviceName = string.Empty;
            StoreName = string.Empty;
            DeviceId = null;
            LicenseTier = string.Empty;
        }
    }

    [RelayCommand]
    private async Task ActivateAsync()
    {
        // Clears any earlier outcome so a stale error is not shown beside the new attempt.
        StatusMessage = null;
        IsStatusError = false;

        if (string.IsNullOrWhiteSpace(ApiUrl))
        {
            Fail("Enter the SyncApi URL");
            return;
        }

        if (string.IsNullOrWhiteSpace(RegistrationCode))
        {
            Fail("Enter the registration code");
            return;
        }

        // Validation happens before this, so an empty field never leaves the card in the working
        // state.
        IsWorking = true;
        // Kept for the store bootstrap after the manager PIN; the code field is cleared on success.
        var apiUrl = ApiUrl.Trim();
        var code = RegistrationCode.Trim();

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var sender = scope.ServiceProvider.GetRequiredService<IMediator>();

            var result = await sender.Send(new ActivateDeviceWithSyncCommand(apiUrl, code));

            if (!result.Success)
            {
                // A failed result leaves identity and the entered code untouched, so the user can
                // correct and retry.
                Fail(result.Error ?? "Activation failed");
                return;
            }

            IsActivated = true;
            // A null Profile yields empty strings and a null DeviceId while still marking the
            // device activated.
            DeviceName = result.Profile?.Name ?? string.Empty;
            StoreName = result.Profile?.StoreName ?? string.Empty;
            DeviceId = result.Profile?.Id;
            LicenseTier = result.Profile?.LicenseTier ?? string.Empty;
            RegistrationCode = string.Empty;

            StatusMessage = $"Activated as {DeviceName} in {StoreName}";
            IsStatusError = false;

            // Drive a check-in now.
            if (_monitor is not null)
            {
                // Awaited before the PIN prompt so the status pill reflects the new registration
                // first.
                await _monitor.RefreshAsync();
            }

            // Prompt for the manager PIN, then run the store bootstrap: metadata, suppliers, the
            // store's terminal layout (IStoreConfigBootstrapper), customers, catalogue and cashiers
            // from the back office. The device is activated already, so the bootstrap skips that step.
            ManagerPinDialog.RequestPin(async () =>
            {
                // The callback has its own try because it runs when the PIN is supplied, and its
                // errors are reported as a layout sync error rather than through Fail.
                try
                {
                    using var bootScope = _serviceProvider.CreateScope();
                    var bootstrap = await bootScope.ServiceProvider.GetRequiredService<IMediator>()
                        .Send(new RunSyncBootstrapCommand(apiUrl, code, null, null));
                    // Lists every step that did not succeed as "Name: Detail" joined by "; "; with
                    // two failed steps this reads "Store data synced with warnings: A: x; B: y".
                    StatusMessage = bootstrap.AnyWarnings
                        ? "Store data synced with warnings: " + string.Join("; ", bootstrap.Steps
                            .Where(s => s.Status != BootstrapStepStatus.Succeeded)
                            .Select(s => $"{s.Name}: {s.Detail}"))
                        : "Store data synced from back office";
                    IsStatusError = bootstrap.AnyWarnings;
                }
                catch (Exception ex)
                {
                    StatusMessage = $"Layout sync error: {ex.Message}";
                    IsStatusError = true;
                }
            });
        }
        catch (Exception ex)
        {
            Fail(ex.Message);
        }
        finally
        {
            // Resets the busy flag whether activation failed, threw or succeeded.
            IsWorking = false;
        }
    }

    [RelayCommand]
    private void ShowUnchainConfirm() => IsUnchainConfirmVisible = true;

    [RelayCommand]
    private void CancelUnchain() => IsUnchainConfirmVisible = false;

    [RelayCommand]
    private async Task ConfirmUnchainAsync()
    {
        // Hides the confirmation first so it cannot be confirmed twice while the command runs.
        IsUnchainConfirmVisible = false;
        IsWorking = true;

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var sender = scope.ServiceProvider.GetRequiredService<IMediator>();
            await sender.Send(new UnchainFromSyncCommand());

            // Local identity is cleared only after the unchain command returns; if it throws, the
            // card keeps its activated state and shows the error.
            IsActivated = false;
            DeviceName = string.Empty;
            StoreName = string.Empty;
            DeviceId = null;
            LicenseTier = string.Empty;
            RegistrationCode = string.Empty;
            StatusMessage = "Unchained from the back office. You can now re-activate against the same or a different server.";
            IsStatusError = false;

            if (_monitor is not null)
            {
                // Refresh afterwards lets the monitor push its cleared snapshot, which
                // ApplySnapshot turns into the not-activated state.
                await _monitor.RefreshAsync();
            }
        }
        catch (Exception ex)
        {
            Fail(ex.Message);
        }
        finally
        {
            IsWorking = false;
        }
    }

    /// <summary>
    /// Shared by both commands: shows the message and marks it as an error for styling.
    /// </summary>
    private void Fail(string msg)
    {
        StatusMessage = msg;
        IsStatusError = true;
    }

    public void Dispose()
    {
        if (_monitor is not null && _monitorHandler is not null)
        {
            // Removing the handler stops the monitor holding a reference to this view model and
            // calling into it after disposal.
            _monitor.StatusChanged -= _monitorHandler;
        }
    }
}
