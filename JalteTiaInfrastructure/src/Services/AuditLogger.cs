/*
 * Writes one audit row per call, stamped with the UTC time and the cashier id. The old and new
 * values are stored as compact camelCase JSON strings, and each row is saved right away through
 * the database context.
 */
using System.Text.Json;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Services;

public class AuditLogger : IAuditLogger
{
    private readonly IJalteTiaDbContext _db;
    /// <summary>
    /// The options are static, so every logger instance shares one options object and serializes
    /// values the same way.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = false, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    public AuditLogger(IJalteTiaDbContext dbContext)
    {
        _db = dbContext;
    }

    public async Task LogAsync(int cashierId, string eventType, string entityType,
        string entityId, object? oldValue = null, object? newValue = null, string? details = null)
    {
        var entry = new AuditLogEntry
        {
            Timestamp = DateTime.UtcNow,
            CashierId = cashierId,
            EventType = eventType,
            EntityType = entityType,
            EntityId = entityId,
            OldValue = oldValue != null ? JsonSerializer.Serialize(oldValue, JsonOptions) : null,
            NewValue = newValue != null ? JsonSerializer.Serialize(newValue, JsonOptions) : null,
            Details = details
        };

        _db.AuditLogEntries.Add(entry);
        // Saving inside each call commits the entry immediately rather than waiting for a caller's
        // later save.
        await _db.SaveChangesAsync();
    }
}
