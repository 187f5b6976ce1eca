using System.Text.Json;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Sync;

/// <summary>
/// Makes an encrypted copy of the database ("jaltetia-yyyyMMdd-HHmmss.fiscobackup" in the
/// "sync-backups" folder under the app data folder) and uploads it to the back office. A failed
/// upload keeps the file and queues it under the "BackupUpload" kind for DrainQueueAsync; an
/// uploaded file is deleted.
/// </summary>
public class SyncBackupService : ISyncBackupService
{
    public const string QueueKind = "BackupUpload";

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ISyncApiClient _apiClient;
    private readonly IBackupEncryption _encryption;
    private readonly IDatabaseMaintenance _database;
    private readonly IAppDataPathProvider _appData;
    private readonly ILogger<SyncBackupService> _logger;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public SyncBackupService(
        IServiceScopeFactory scopeFactory,
        ISyncApiClient apiClient,
        IBackupEncryption encryption,
        IDatabaseMaintenance database,
        IAppDataPathProvider appData,
        ILogger<SyncBackupService> logger)
    {
        _scopeFactory = scopeFactory;
        _apiClient = apiClient;
        _encryption = encryption;
        _database = database;
        _appData = appData;
        _logger = logger;
    }

    public async Task<BackupUploadOutcome> BuildAndUploadAsync(string? notes, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            var apiUrl = await ReadApiUrlAsync(settings);
            if (apiUrl is null)
                return new BackupUploadOutcome(false, 0, null,
                    "No back office is configured: activate sync in Settings → Sync to upload backups.", false);

            if (!File.Exists(_database.DatabaseFilePath))
                return new BackupUploadOutcome(false, 0, null, "Database file not found.", false);

            var dir = Path.Combine(_appData.GetAppDataDir(), "sync-backups");
            Directory.CreateDirectory(dir);
            var fileName = $"jaltetia-{DateTime.Now:yyyyMMdd-HHmmss}.fiscobackup";
            var filePath = Path.Combine(dir, fileName);

            // Pools are released before the copy so open connections do not hold the file.
            var tempPath = Path.Combine(Path.GetTempPath(), $".jt-sync-backup-{Guid.NewGuid():N}.tmp");
            _database.ReleaseConnectionPools();
            File.Copy(_database.DatabaseFilePath, tempPath, overwrite: true);
            try
            {
                await _encryption.EncryptFileAsync(tempPath, filePath);
            }
            finally
            {
                if (File.Exists(tempPath)) File.Delete(tempPath);
            }
            var size = new FileInfo(filePath).Length;

            var result = await _apiClient.UploadBackupAsync(apiUrl, filePath, fileName, notes, ct);
            if (result != null)
            {
                File.Delete(filePath);
                _logger.LogInformation("Backup {File} uploaded as {Id}", fileName, result.Id);
                return new BackupUploadOutcome(true, size, fileName, null, false);
            }

            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            db.SyncQueueEntries.Add(new SyncQueueEntry
            {
                Kind = QueueKind,
                Payload = JsonSerializer.Serialize(new QueuedBackup(filePath, fileName, notes)),
                CreatedAt = DateTime.UtcNow,
            });
            await db.SaveChangesAsync(ct);
            _logger.LogWarning("Backup {File} upload failed, queued", fileName);
            return new BackupUploadOutcome(false, size, fileName, "The back office could not be reached.", true);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Uploads queued backups oldest first and stops at the first failure; an entry whose file is
    /// gone is dropped.
    /// </summary>
    public async Task DrainQueueAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();

            var apiUrl = await ReadApiUrlAsync(settings);
            if (apiUrl is null) return;

            var entries = await db.SyncQueueEntries
                .Where(e => e.Kind == QueueKind)
                .OrderBy(e => e.Id)
                .ToListAsync(ct);

            foreach (var entry in entries)
            {
                QueuedBackup? queued;
                try { queued = JsonSerializer.Deserialize<QueuedBackup>(entry.Payload); }
                catch (JsonException) { queued = null; }
                if (queued == null || !File.Exists(queued.FilePath))
                {
                    db.SyncQueueEntries.Remove(entry);
                    continue;
                }

                var result = await _apiClient.UploadBackupAsync(apiUrl, queued.FilePath, queued.FileName, queued.Notes, ct);
                if (result == null)
                {
                    entry.Attempts++;
                    entry.LastAttemptAt = DateTime.UtcNow;
                    entry.LastError = "Upload failed";
                    break;
                }

                db.SyncQueueEntries.Remove(entry);
                File.Delete(queued.FilePath);
            }

            await db.SaveChangesAsync(ct);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// The back office URL, or null unless sync is enabled and activated ("Sync.Enabled" and
    /// "Sync.IsActivated" both "true") and a URL is set.
    /// </summary>
    private static async Task<string?> ReadApiUrlAsync(ISettingsService settings)
    {
        var enabled = await settings.GetAsync("Sync.Enabled", "false") ?? "false";
        var activated = await settings.GetAsync("Sync.IsActivated", "false") ?? "false";
        var apiUrl = await settings.GetAsync("Sync.ApiUrl");
        return string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase)
               && string.Equals(activated, "true", StringComparison.OrdinalIgnoreCase)
               && !string.IsNullOrWhiteSpace(apiUrl)
            ? apiUrl
            : null;
    }

    /// <summary>The serialized payload of a BackupUpload queue entry.</summary>
    private record QueuedBackup(string FilePath, string FileName, string? Notes);
}
