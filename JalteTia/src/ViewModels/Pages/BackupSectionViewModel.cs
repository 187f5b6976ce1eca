/*
 * Backs a backup settings page that exports the database to a folder, restores it from a chosen
 * file, and uploads backups to the back office when sync is turned on. The constructor starts an
 * asynchronous load without awaiting it. That load fills the backup path, the newest local backup,
 * the sync state and the auto-upload toggle from stored settings. The commands then act on those
 * bound properties through MediatR commands or a sync service. IsWorking and IsUploading mark
 * operations in progress, and StatusMessage carries errors and results back to the view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Backup.Commands;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Settings.Commands;
using JalteTia.Application.Sync;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace JalteTia.ViewModels.Pages;

public partial class BackupSectionViewModel : ObservableObject
{
    /// <summary>
    /// Root provider; most operations open their own scope and dispose it when they finish.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public string DisplayName => "Backup";

    [ObservableProperty]
    private string _backupPath = string.Empty;

    [ObservableProperty]
    private string _lastBackupInfo;

    [ObservableProperty]
    private string _restoreBackupFilePath = string.Empty;

    [ObservableProperty]
    private string _confirmationPhrase = string.Empty;

    [ObservableProperty]
    private string _statusMessage;

    [ObservableProperty]
    private bool _isWorking;

    // Sync backup (upload a .fiscobackup to the back office)
    [ObservableProperty]
    private bool _isSyncActivated;

    [ObservableProperty]
    private bool _autoUploadOnShiftClose = true;

    [ObservableProperty]
    private string _syncStatusText;

    [ObservableProperty]
    private string _lastSyncBackupInfo;

    [ObservableProperty]
    private bool _isUploading;

    /// <summary>
    /// Stays false until LoadAsync has set AutoUploadOnShiftClose from the store, so that the load
    /// itself is not written back as a user change.
    /// </summary>
    private bool _autoUploadLoaded;

    public BackupSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // Fire-and-forget: the constructor returns before any setting is read, so properties keep
        // their field defaults until the load completes.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var defaultPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "JalteTiaBackups");

        var path = await settings.GetAsync("System.BackupPath", defaultPath);
        // A null from the store falls back to the Documents/JalteTiaBackups default.
        BackupPath = path ?? defaultPath;

        RefreshLastBackupInfo();

        // Sync counts as activated only when both Sync.Enabled and Sync.IsActivated equal "true",
        // ignoring case; for example, Enabled "True" with IsActivated "false" gives false.
        var enabled = await settings.GetAsync("Sync.Enabled", "false") ?? "false";
        var activated = await settings.GetAsync("Sync.IsActivated", "false") ?? "false";
        IsSyncActivated = string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase)
                          && string.Equals(activated, "true", StringComparison.OrdinalIgnoreCase);

        var auto = await settings.GetAsync("Sync.AutoBackupOnShiftClose", "true") ?? "true";
        AutoUploadOnShiftClose = string.Equals(auto, "true", StringComparison.OrdinalIgnoreCase);
        // Set after the toggle is assigned, so the change callback raised by that assignment
        // returns early.
        _autoUploadLoaded = true;

        SyncStatusText = IsSyncActivated
            ? "Sync is active — backups can be uploaded to the back office."
            : "Sync is not activated. Complete activation in Settings → Sync to enable cloud backups.";
    }

    /// <summary>Persists the auto-backup-on-shift-close toggle as soon as it changes.</summary>
    partial void OnAutoUploadOnShiftCloseChanged(bool value)
    {
        // Ignores changes made before loading finishes, including the one LoadAsync makes when the
        // stored value differs from the default of true.
        if (!_autoUploadLoaded)
            return;

        _ = PersistAutoUploadAsync(value);
    }

    private async Task PersistAutoUploadAsync(bool value)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new SaveSettingCommand("Sync.AutoBackupOnShiftClose", value ? "true" : "false"));
        }
        catch
        {
            // Persisting the toggle is best-effort; the next load re-reads the stored value.
        }
    }

    [RelayCommand]
    private async Task UploadToSyncAsync()
    {
        // Returns at once if an upload is already in progress, so repeated clicks start at most
        // one upload.
        if (IsUploading)
            return;

        StatusMessage = null;
        LastSyncBackupInfo = null;
        IsUploading = true;
        try
        {
            // Resolved from the root provider rather than a scope, unlike the MediatR calls.
            var sync = _serviceProvider.GetRequiredService<ISyncBackupService>();
            var outcome = await sync.BuildAndUploadAsync("Manual upload from POS");

            // Three outcomes: success shows the file name and size, queued shows the name and the
            // error text, and anything else shows the error in StatusMessage.
            if (outcome.Success)
            {
                // Integer division truncates, so 1,536,000 bytes shows as 1500 KB and a file under
                // 1024 bytes shows as 0 KB.
                LastSyncBackupInfo = $"Uploaded {outcome.FileName} ({outcome.FileSizeBytes / 1024} KB)";
            }
            else if (outcome.Queued)
            {
                LastSyncBackupInfo = $"{outcome.FileName} queued for retry ({outcome.ErrorMessage})";
            }
            else
            {
                StatusMessage = outcome.ErrorMessage ?? "Upload failed";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
        finally
        {
            IsUploading = false;
        }
    }

    /// <summary>
    /// Describes the newest *.fiscobackup in BackupPath. A missing folder and an empty folder give
    /// the same text, and any I/O or path error gives a fixed message instead of throwing.
    /// </summary>
    private void RefreshLastBackupInfo()
    {
        try
        {
            if (!Directory.Exists(BackupPath))
            {
                LastBackupInfo = "No backups yet";
                return;
            }

            var files = new DirectoryInfo(BackupPath).GetFiles("*.fiscobackup");
            if (files.Length == 0)
            {
                LastBackupInfo = "No backups yet";
                return;
            }

            // Chooses by last write time, not by file name.
            var newest = files.OrderByDescending(f => f.LastWriteTime).First();
            LastBackupInfo = $"Last backup: {newest.Name}, {newest.Length / 1024} KB, {newest.LastWriteTime:yyyy-MM-dd HH:mm}";
        }
        catch
        {
            LastBackupInfo = "Could not read backup folder";
        }
    }

    [RelayCommand]
    private async Task BrowseBackupFolderAsync()
    {
        var provider = StoragePickerHelper.GetProvider();
        if (provider is null)
        {
            StatusMessage = "Could not open folder picker";
            return;
        }

        Avalonia.Platform.Storage.IStorageFolder startFolder = null;
        if (Directory.Exists(BackupPath))
        {
            // If the path cannot be turned into a Uri or a storage folder, the exception is
            // ignored and startFolder stays null, so the picker opens at its default location.
            try { startFolder = await provider.TryGetFolderFromPathAsync(new Uri(BackupPath)); } catch { }
        }

        var result = await provider.OpenFolderPickerAsync(
            new Avalonia.Platform.Storage.FolderPickerOpenOptions
            {
                Title = "Choose backup folder",
                AllowMultiple = false,
                SuggestedStartLocation = startFolder
            });

        // An empty result means the user cancelled, and BackupPath is left unchanged.
        if (result.Count > 0)
        {
            // The choice is only held in memory here; it is stored when ExportBackupAsync runs.
            BackupPath = result[0].Path.LocalPath;
            RefreshLastBackupInfo();
        }
    }

    [RelayCommand]
    private async Task BrowseRestoreFileAsync()
    {
        var provider = StoragePickerHelper.GetProvider();
        if (provider is null)
        {
            StatusMessage = "Could not open file picker";
            return;
        }

        Avalonia.Platform.Storage.IStorageFolder startFolder = null;
        if (Directory.Exists(BackupPath))
        {
            try { startFolder = await provider.TryGetFolderFromPathAsync(new Uri(BackupPath)); } catch { }
        }

        // The backup filter comes first; the "All files" entry still allows picking a file with
        // another extension.
        var result = await provider.OpenFilePickerAsync(
            new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Choose backup file to restore",
                AllowMultiple = false,
                SuggestedStartLocation = startFolder,
                FileTypeFilter = new[]
                {
                    new Avalonia.Platform.Storage.FilePickerFileType("FiscoBridge POS Backup")
                    {
                        Patterns = new[] { "*.fiscobackup" }
                    },
                    new Avalonia.Platform.Storage.FilePickerFileType("All files")
                    {
                        Patterns = new[] { "*.*" }
                    }
                }
            });

        if (result.Count > 0)
        {
            RestoreBackupFilePath = result[0].Path.LocalPath;
        }
    }

    [RelayCommand]
    private async Task ExportBackupAsync()
    {
        StatusMessage = null;
        IsWorking = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            // The path is saved before the export, so the chosen folder is kept even if the export
            // then fails.
            await mediator.Send(new SaveSettingCommand("System.BackupPath", BackupPath));

            // The export response carries Success, FilePath, FileSizeBytes and ErrorMessage; a
            // failure that throws is caught below instead.
            var response = await mediator.Send(new ExportBackupCommand(BackupPath));

            if (response.Success)
            {
                StatusMessage = $"Backup exported: {Path.GetFileName(response.FilePath)} ({response.FileSizeBytes / 1024} KB)";
                RefreshLastBackupInfo();
            }
            else
            {
                StatusMessage = response.ErrorMessage ?? "Backup failed";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
        finally
        {
            IsWorking = false;
        }
    }

    [RelayCommand]
    private async Task RestoreBackupAsync()
    {
        StatusMessage = null;
        IsWorking = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            // The confirmation phrase is passed through unchecked; the handler decides whether it
            // and the file path are acceptable.
            var response = await mediator.Send(new RestoreBackupCommand(RestoreBackupFilePath, ConfirmationPhrase));

            if (response.Success)
            {
                StatusMessage = "Database restored — the application will now close. Please restart.";
                // Waits 3000 ms so the message can appear, then ends the process with exit code 0;
                // the returned task is not observed.
                _ = Task.Delay(3000).ContinueWith(_ => Environment.Exit(0));
            }
            else
            {
                StatusMessage = response.ErrorMessage ?? "Restore failed";
            }
        }
        catch (ValidationException ex)
        {
            // Only the first validation error is shown, with a generic text when the error list is
            // empty.
            StatusMessage = ex.Errors.FirstOrDefault()?.ErrorMessage ?? "Validation failed";
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
        finally
        {
            IsWorking = false;
        }
    }
}
