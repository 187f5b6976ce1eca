namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Records who changed which entity. Old and new values are optional, so a creation or deletion can
/// leave one side null.
/// </summary>
public interface IAuditLogger
{
    /// <summary>
    /// Logs an audit event with optional old/new values.
    /// </summary>
    Task LogAsync(int cashierId, string eventType, string entityType, string entityId,
        object? oldValue = null, object? newValue = null, string? details = null);
}
