/*
 * Immutable record shapes for syncing: a promotion carries its own list of conditions, the
 * promotions delta pairs items with a server timestamp, and a generic envelope does the same for
 * any payload.
 */
using System;
using System.Collections.Generic;

namespace JalteTia.Application.Sync;

public record SyncPromotionConditionDto(
    int Id,
    string ConditionType,
    int? TargetId,
    int? MinQuantity,
    int? FreeQuantity,
    decimal? MinCartTotal
);

/// <summary>
/// Record equality compares Conditions by list reference, so two promotions with equal but separate
/// condition lists are not equal.
/// </summary>
public record SyncPromotionDto(
    int Id,
    string Name,
    string Type,
    string DiscountType,
    decimal Value,
    DateTime ValidFrom,
    DateTime ValidTo,
    bool IsActive,
    DateTime UpdatedAt,
    List<SyncPromotionConditionDto> Conditions
);

public record SyncPromotionsDeltaResponse(
    DateTime ServerTimestamp,
    List<SyncPromotionDto> Items
);

public record SyncPushCustomerRequest(
    string Name,
    string? TaxId,
    string? BusinessId,
    string? CustomerType,
    string? Address,
    string? City,
    string? Email,
    string? Phone
);

public record SyncPushCustomerResponse(
    int Id,
    bool IsDuplicate,
    int? CanonicalId
);

public record SyncResponseEnvelope<T>(
    T Items,
    DateTime ServerNow
);
