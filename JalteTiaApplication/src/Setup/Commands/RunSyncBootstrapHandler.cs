/*
 * Sets up a register in a fixed sequence: device activation, then server bootstrap metadata,
 * suppliers, store configuration, customers, catalog and cashiers. Activation is handled inline,
 * and a failed activation ends the run at once. Each later step goes through RunStepAsync, which
 * reports progress to the shared notifier and appends a BootstrapStepResult to a single list that
 * is returned at the end. A step that throws becomes a warning and the next step still runs.
 * Cancellation escapes the handler, and no result is returned.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Setup.Bootstrap;
using JalteTia.Application.Sync;
using JalteTia.Application.Sync.Commands;
using MediatR;

namespace JalteTia.Application.Setup.Commands;

/// <summary>
/// Orkestreerar bootstrap-stegen i exakt ordning. Varje steg efter aktiveringen är try/catch'at
/// — ett avbrutet steg pausar INTE resten (en tom katalog e.d. ska inte blockera
/// kassaregistret från att starta). Endast råa avbrott (<see cref="OperationCanceledException"/>)
/// propagerar så att felvyn kan erbjuda "Försök igen" som startar om hela sekvensen.
/// </summary>
public class RunSyncBootstrapHandler : IRequestHandler<RunSyncBootstrapCommand, RunSyncBootstrapResult>
{
    /// <summary>
    /// The mediator is used for activation and for applying bootstrap metadata. The sync services
    /// and the bootstrapper do the per-step work, and the notifier receives every progress event.
    /// </summary>
    private readonly ISender _mediator;
    private readonly ISyncApiClient _syncClient;
    private readonly IBootstrapProgressNotifier _notifier;
    private readonly IStoreConfigBootstrapper _storeConfigBootstrapper;
    private readonly ICashierSyncService _cashierSync;
    private readonly ICustomerSyncService _customerSync;
    private readonly ICatalogSyncService _catalogSync;
    private readonly ISupplierSyncService _supplierSync;
    private readonly IAppDataPathProvider _appData;
    private readonly ISettingsService _settings;

    public RunSyncBootstrapHandler(
        ISender mediator,
        ISyncApiClient syncClient,
        IBootstrapProgressNotifier notifier,
        IStoreConfigBootstrapper storeConfigBootstrapper,
        ICashierSyncService cashierSync,
        ICustomerSyncService customerSync,
        ICatalogSyncService catalogSync,
        ISupplierSyncService supplierSync,
        IAppDataPathProvider appData,
        ISettingsService settings)
    {
        _mediator = mediator;
        _syncClient = syncClient;
        _notifier = notifier;
        _storeConfigBootstrapper = storeConfigBootstrapper;
        _cashierSync = cashierSync;
        _customerSync = customerSync;
        _catalogSync = catalogSync;
        _supplierSync = supplierSync;
        _appData = appData;
        _settings = settings;
    }

    /// <summary>
    /// Kör ett enskilt bootstrap-steg: notifierar Started/Succeeded/Warned (ett avbrutet
    /// steg ska INTE pausa resten) och lägger detaljraden i samlingen som returneras.
    /// Avbrott (<see cref="OperationCanceledException"/>) kastas vidare.
    /// </summary>
    private async Task RunStepAsync(string name, Func<Task<string>> step, List<BootstrapStepResult> results, CancellationToken ct)
    {
        // Started is raised outside the try, so a cancellation leaves this step started with no
        // closing Succeeded or Warned event.
        _notifier.RaiseStarted(name);
        try
        {
            // The string the step returns is used both as the notifier detail and as the stored
            // result detail.
            var detail = await step();
            _notifier.RaiseSucceeded(name, detail);
            results.Add(new BootstrapStepResult(name, BootstrapStepStatus.Succeeded, detail));
        }
        catch (OperationCanceledException) { throw; }  // låt hela bootstrap-sekvensen avbrytas
        catch (Exception ex)
        {
            // The exception message is the only information kept about the failure; the exception
            // itself is not rethrown or stored.
            _notifier.RaiseWarned(name, ex.Message);
            results.Add(new BootstrapStepResult(name, BootstrapStepStatus.Warned, ex.Message));
        }
    }

    public async Task<RunSyncBootstrapResult> Handle(RunSyncBootstrapCommand request, CancellationToken ct)
    {
        // The full list of step names goes to the notifier before any step starts, on every run,
        // including a retry.
        _notifier.Reset(BootstrapStepNames.All);
        var results = new List<BootstrapStepResult>();

        // ── 1. Enhetsaktivering ──
        var deviceIdRaw = await _settings.GetAsync(SettingKeys.DeviceId, "");
        // Activation is skipped when a device id is already stored (the activation wrote it); the
        // empty default runs a new activation.
        var alreadyActivated = !string.IsNullOrEmpty(deviceIdRaw);

        // Activation does not use RunStepAsync because its failure must stop the sequence instead
        // of becoming a warning. Exceptions from the settings reads or the mediator here are not
        // caught and reach the caller.
        _notifier.RaiseStarted(BootstrapStepNames.Activate);
        if (alreadyActivated)
        {
            var existingName = await _settings.GetAsync(SettingKeys.DeviceName, "");
            var profileName = await _settings.GetAsync(SettingKeys.AssignedStoreProfileName, "");
            // Only when both the device name and the profile name are empty is the fixed message
            // used. With name "Kassa 1" and an empty profile, the detail becomes "Redan aktiverad:
            // Kassa 1 · ".
            var detail = string.IsNullOrEmpty(existingName) && string.IsNullOrEmpty(profileName)
                ? "Ny databas \u2022 redan aktiverad i tidigare installation."
                : $"Redan aktiverad: {existingName} \u00b7 {profileName}";
            _notifier.RaiseSucceeded(BootstrapStepNames.Activate, detail);
            results.Add(new BootstrapStepResult(BootstrapStepNames.Activate, BootstrapStepStatus.Succeeded, detail));
        }
        else
        {
            var activation = await _mediator.Send(
                new ActivateDeviceWithSyncCommand(request.ApiUrl, request.RegistrationCode), ct);
            // On failure the results hold only the Failed activation entry, and none of the later
            // steps are started.
            if (!activation.Success)
            {
                // A null error from the activation result falls back to a fixed message, so the
                // notifier and the result always get text.
                var message = activation.Error ?? "Okänt aktiveringsfel.";
                _notifier.RaiseFailed(BootstrapStepNames.Activate, message);
                results.Add(new BootstrapStepResult(BootstrapStepNames.Activate, BootstrapStepStatus.Failed, message));
                // Utan aktivering kan resten inte köras — låt felvyn visa "Försök igen".
                return new RunSyncBootstrapResult(false, true, results);
            }
            var profile = activation.Profile;
            // A successful activation without a profile still succeeds, with a generic detail.
            var activationDetail = profile is not null
                ? $"{profile.StoreName} · {profile.Name}"
                : "Enheten registrerades.";
            _notifier.RaiseSucceeded(BootstrapStepNames.Activate, activationDetail);
            results.Add(new BootstrapStepResult(BootstrapStepNames.Activate, BootstrapStepStatus.Succeeded, activationDetail));
        }

        // ── 2. Bootstrap-metadata från servern ──
        await RunStepAsync(BootstrapStepNames.BootstrapMetadata, async () =>
        {
            // A null response is turned into an exception, so RunStepAsync records this step as
            // Warned with that message.
            var metadata = await _syncClient.GetBootstrapMetadataAsync(request.ApiUrl, ct);
            if (metadata is null)
            {
                throw new InvalidOperationException("Servern returnerade ingen bootstrap-metadata.");
            }
            // The metadata is applied before the company name is read. If applying throws, the
            // step warns and no company name is reported.
            await _mediator.Send(new ApplyBootstrapMetadataCommand(metadata), ct);
            // A company name that is null, empty or only whitespace is shown as the fallback text.
            var companyName = string.IsNullOrWhiteSpace(metadata.Branding.CompanyName)
                ? "okänt företag"
                : metadata.Branding.CompanyName;
            return "Företag: " + companyName;
        }, results, ct);

        // ── 3. Leverantörer ──
        await RunStepAsync(BootstrapStepNames.Suppliers, async () =>
        {
            // A full pull that throws only warns this step; store configuration still runs next.
            await _supplierSync.FullPullAsync(ct);
            return "Hämtning klar.";
        }, results, ct);

        // ── 4. Butikskonfiguration ──
        await RunStepAsync(BootstrapStepNames.StoreConfig, async () =>
        {
            var appDataDir = _appData.GetAppDataDir();
            // The app data directory is resolved once per run and passed to the bootstrapper.
            var bootstrapResult = await _storeConfigBootstrapper.RunAsync(appDataDir, ct);
            if (!bootstrapResult.Success)
            {
                // An unsuccessful result is converted into an exception carrying ErrorReason, or a
                // fallback, so it is reported through the same Warned path as a thrown error.
                throw new InvalidOperationException(bootstrapResult.ErrorReason ?? "Okänt fel.");
            }
            // Rapportera hur många poster som tömdes.
            return $"Butiksdata: {bootstrapResult.WipedCount} poster rensat.";
        }, results, ct);

        // ── 5. Kunder ──
        await RunStepAsync(BootstrapStepNames.Customers, async () =>
        {
            await _customerSync.FullPullAsync(ct);
            return "Hämtning klar.";
        }, results, ct);

        // ── 6. Katalog ──
        await RunStepAsync(BootstrapStepNames.Catalog, async () =>
        {
            await _catalogSync.FullPullAsync(ct);
            return "Hämtning klar.";
        }, results, ct);

        // ── 7. Kassörer ──
        await RunStepAsync(BootstrapStepNames.Cashiers, async () =>
        {
            await _cashierSync.FullPullAsync(ct);
            return "Hämtning klar.";
        }, results, ct);

        // Without cancellation the list holds seven entries. For example, if only the catalog pull
        // threw, the result is (true, true, results), with six Succeeded entries and one Warned
        // entry.
        return new RunSyncBootstrapResult(true, results.Any(r => r.Status == BootstrapStepStatus.Warned), results);
    }
}
