/*
 * Declares immutable records for data sync: supplier rows carrying an UpdatedAt stamp and returned
 * in a delta response, plus a table status change pushed with a Guid request id and a UTC
 * occurrence time.
 */
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Sync;

// ──────────────────────────────────────────────
//  Supplier
// ──────────────────────────────────────────────
public record SyncSupplierDto(
    int Id, string Name, string? ContactName,
    string? Email, string? Phone, string? Address,
    string? City, string? Notes,
    bool IsActive, DateTime UpdatedAt);

/// <summary>
/// Pairs the supplier items with a server clock reading.
/// </summary>
public record SyncSuppliersDeltaResponse(
    DateTime ServerTimestamp,
    List<SyncSupplierDto> Items);

// ──────────────────────────────────────────────
//  Table Status Push
// ──────────────────────────────────────────────
public record TableStatusPushDto(
    Guid RequestId,
    int TableId,
    TableStatus Status,
    int CashierId,
    DateTime OccurredAtUtc);
