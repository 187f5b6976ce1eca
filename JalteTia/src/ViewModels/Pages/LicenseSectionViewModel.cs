/*
 * Shows the current license on a settings page and lets the user change it. The displayed fields
 * start with unlicensed defaults. ApplyInfo fills them from a LicenseInfo at construction and
 * again after each offline activation or reload. Every command opens its own service scope,
 * resolves ILicenseService, IMediator or the SDC license cache from it, and disposes the scope
 * when the command ends. Commands report their outcome through StatusMessage, which every command
 * except the file browser clears at its start.
 */
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Advance.Queries;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Settings.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

public partial class LicenseSectionViewModel : ObservableObject
{
    /// <summary>
    /// Root provider only; services are resolved from short-lived scopes created per call rather
    /// than held in fields.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public string DisplayName => "License";

    [ObservableProperty] private string _tierText = "Lite";
    [ObservableProperty] private string _licensedTo = "Unlicensed";
    [ObservableProperty] private string _expiresAtText = "—";
    [ObservableProperty] private string _modulesText = "Retail";
    [ObservableProperty] private bool _isValid;
    [ObservableProperty] private string? _invalidReason;

    [ObservableProperty] private string _licenseFilePath = string.Empty;
    [ObservableProperty] private string _activationCode = string.Empty;
    [ObservableProperty] private string? _statusMessage;

    public LicenseSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // Runs synchronously, so the page shows the stored license as soon as the view model is
        // built.
        LoadCurrent();
    }

    private void LoadCurrent()
    {
        using var scope = _serviceProvider.CreateScope();
        var license = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        ApplyInfo(license.GetCurrentLicense());
    }

    private void ApplyInfo(JalteTia.Domain.ValueObjects.LicenseInfo info)
    {
        TierText = info.Tier.ToString();
        LicensedTo = info.LicensedTo;
        // A null expiry shows the dash placeholder; otherwise the date is formatted as four-digit
        // year, month and day.
        ExpiresAtText = info.ExpiresAt is null ? "—" : info.ExpiresAt.Value.ToString("yyyy-MM-dd");
        // Modules "A" and "B" become "A, B"; an empty module list leaves the text empty.
        ModulesText = string.Join(", ", info.ActiveModules);
        IsValid = info.IsValid;
        InvalidReason = info.InvalidReason;

    }

    [RelayCommand]
    private async Task BrowseLicenseFileAsync()
    {
        var provider = StoragePickerHelper.GetProvider();
        if (provider is null)
        {
            StatusMessage = "Could not open file picker";
            return;
        }

        var result = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Choose license file",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("License File")
                {
                    Patterns = new[] { "*.dat", "*.pfx", "*.json" }
                },
                new FilePickerFileType("All files")
                {
                    Patterns = new[] { "*.*" }
                }
            }
        });

        // An empty result, as when the picker is cancelled, leaves the previously chosen path
        // unchanged.
        if (result.Count > 0)
            LicenseFilePath = result[0].Path.LocalPath;
    }

    [RelayCommand]
    private async Task ActivateOfflineAsync()
    {
        // Cleared first so a message from an earlier command does not linger beside this command's
        // outcome.
        StatusMessage = null;
        if (string.IsNullOrWhiteSpace(LicenseFilePath))
        {
            StatusMessage = "Pick a license file first";
            return;
        }

        using var scope = _serviceProvider.CreateScope();
        var license = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        var info = await license.ActivateOfflineAsync(LicenseFilePath);
        ApplyInfo(info);
        // A valid result reports the tier; an invalid one shows its reason, or the generic failure
        // text when no reason is given.
        StatusMessage = info.IsValid ? $"Activated: {info.Tier}" : info.InvalidReason ?? "Activation failed";
    }

    [RelayCommand]
    private async Task ActivateOnlineAsync()
    {
        StatusMessage = null;
        if (string.IsNullOrWhiteSpace(ActivationCode))
        {
            StatusMessage = "Enter an activation code";
            return;
        }

        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        // Stores the entered code through the settings command under the key shown; no license is
        // activated or applied here, and the displayed fields stay as they were.
        await mediator.Send(new SaveSettingCommand("License.FilePath", ActivationCode));
        StatusMessage = "Online activation will be available in the next release. Code saved — use offline activation with the license file your vendor will provide.";
    }

    [RelayCommand]
    private async Task ReloadAsync()
    {
        StatusMessage = null;
        using var scope = _serviceProvider.CreateScope();
        var license = scope.ServiceProvider.GetRequiredService<ILicenseService>();
        // The service returns the re-read license, and ApplyInfo refreshes every displayed field
        // before the confirmation is shown.
        var info = await license.ReloadAsync();
        ApplyInfo(info);
        StatusMessage = "Reloaded";
    }

    [RelayCommand]
    private async Task RefreshSdcLicenseAsync()
    {
        StatusMessage = null;
        using var scope = _serviceProvider.CreateScope();
        var cache = scope.ServiceProvider.GetRequiredService<ISdcProLicenseCache>();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        // The cache is invalidated before the query is sent, using services from the same scope.
        cache.Invalidate();
        var status = await mediator.Send(new CheckSdcProLicenseQuery(true));
        // Pro status takes priority; otherwise an error, when present, is appended to the Standard
        // message.
        StatusMessage = status.IsPro
            ? "SDC Pro features available"
            : status.Error is null ? "SDC Standard (no advance invoices)" : $"SDC Standard — {status.Error}";
    }
}
